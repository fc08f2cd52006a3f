using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when playback drifted from the external time.
    /// </summary>
    public class UIEvent_ExternalTimeTrackingDrifted : BaseEvent
    {
        public UIEvent_ExternalTimeTrackingDrifted()
        { }
    }
}
