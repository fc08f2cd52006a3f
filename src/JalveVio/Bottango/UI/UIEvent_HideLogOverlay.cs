using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the log overlay.
    /// </summary>
    public class UIEvent_HideLogOverlay : BaseEvent
    {
        public UIEvent_HideLogOverlay()
        { }
    }
}
