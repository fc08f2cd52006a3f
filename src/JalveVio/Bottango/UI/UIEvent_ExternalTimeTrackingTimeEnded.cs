using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when external time stopped arriving.
    /// </summary>
    public class UIEvent_ExternalTimeTrackingTimeEnded : BaseEvent
    {
        public UIEvent_ExternalTimeTrackingTimeEnded()
        { }
    }
}
