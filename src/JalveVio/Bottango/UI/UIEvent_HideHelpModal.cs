using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the help modal.
    /// </summary>
    public class UIEvent_HideHelpModal : BaseEvent
    {
        public UIEvent_HideHelpModal()
        { }
    }
}
