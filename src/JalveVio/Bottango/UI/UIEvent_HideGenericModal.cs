using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the generic modal.
    /// </summary>
    public class UIEvent_HideGenericModal : BaseEvent
    {
        public UIEvent_HideGenericModal()
        { }
    }
}
