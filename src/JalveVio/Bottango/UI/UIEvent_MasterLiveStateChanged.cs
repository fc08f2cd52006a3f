using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries whether the hardware is now live.
    /// </summary>
    public class UIEvent_MasterLiveStateChanged : BaseEvent
    {
        public bool isLive { get; }

        public UIEvent_MasterLiveStateChanged(bool isLive)
        {
            this.isLive = isLive;
        }
    }
}
