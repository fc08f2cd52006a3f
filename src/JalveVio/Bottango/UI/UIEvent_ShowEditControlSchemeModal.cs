using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the edit control scheme modal.
    /// </summary>
    public class UIEvent_ShowEditControlSchemeModal : BaseEvent
    {
        public UIEvent_ShowEditControlSchemeModal()
        { }
    }
}
