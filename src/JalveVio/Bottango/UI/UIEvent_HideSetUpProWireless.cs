using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the wireless setup modal.
    /// </summary>
    public class UIEvent_HideSetUpProWireless : BaseEvent
    {
        public UIEvent_HideSetUpProWireless()
        { }
    }
}
