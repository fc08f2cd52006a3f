using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when tracking external time was disabled.
    /// </summary>
    public class UIEvent_ExternalTimeTrackingDisabled : BaseEvent
    {
        public UIEvent_ExternalTimeTrackingDisabled()
        { }
    }
}
