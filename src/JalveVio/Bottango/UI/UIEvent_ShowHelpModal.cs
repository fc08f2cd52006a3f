using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the help modal.
    /// </summary>
    public class UIEvent_ShowHelpModal : BaseEvent
    {
        public UIEvent_ShowHelpModal()
        { }
    }
}
