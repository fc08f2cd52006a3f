using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the log overlay.
    /// </summary>
    public class UIEvent_ShowLogOverlay : BaseEvent
    {
        public UIEvent_ShowLogOverlay()
        { }
    }
}
