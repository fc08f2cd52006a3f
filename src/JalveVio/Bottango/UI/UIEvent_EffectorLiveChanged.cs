using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries an effector and whether it is now live.
    /// </summary>
    public class UIEvent_EffectorLiveChanged : BaseEvent
    {
        public IHardwareEffector effector { get; }
        public bool isLive { get; }

        public UIEvent_EffectorLiveChanged(IHardwareEffector effector, bool isLive)
        {
            this.effector = effector;
            this.isLive = isLive;
        }
    }
}
