using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the connection port modal.
    /// </summary>
    public class UIEvent_HideBoltConnectionPortModal : BaseEvent
    {
        public UIEvent_HideBoltConnectionPortModal()
        { }
    }
}
