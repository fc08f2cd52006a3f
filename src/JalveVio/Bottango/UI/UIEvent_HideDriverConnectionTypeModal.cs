using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the driver connection type modal.
    /// </summary>
    public class UIEvent_HideDriverConnectionTypeModal : BaseEvent
    {
        public UIEvent_HideDriverConnectionTypeModal()
        { }
    }
}
