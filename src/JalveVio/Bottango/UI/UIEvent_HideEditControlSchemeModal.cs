using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the edit control scheme modal.
    /// </summary>
    public class UIEvent_HideEditControlSchemeModal : BaseEvent
    {
        public UIEvent_HideEditControlSchemeModal()
        { }
    }
}
