using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when external time began arriving.
    /// </summary>
    public class UIEvent_ExternalTimeTrackingTimeBegan : BaseEvent
    {
        public UIEvent_ExternalTimeTrackingTimeBegan()
        { }
    }
}
