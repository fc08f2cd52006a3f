using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when tracking external time was enabled.
    /// </summary>
    public class UIEvent_ExternalTimeTrackingEnabled : BaseEvent
    {
        public UIEvent_ExternalTimeTrackingEnabled()
        { }
    }
}
