using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the control input selection modal.
    /// </summary>
    public class UIEvent_HideControlInputSelectionModal : BaseEvent
    {
        public UIEvent_HideControlInputSelectionModal()
        { }
    }
}
