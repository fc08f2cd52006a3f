using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when scrubbing is no longer locked.
    /// </summary>
    public class UIEvent_ScrubLockEnded : BaseEvent
    {
        public UIEvent_ScrubLockEnded()
        { }
    }
}
