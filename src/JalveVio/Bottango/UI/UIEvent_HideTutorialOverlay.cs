using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the tutorial overlay.
    /// </summary>
    public class UIEvent_HideTutorialOverlay : BaseEvent
    {
        public UIEvent_HideTutorialOverlay()
        { }
    }
}
