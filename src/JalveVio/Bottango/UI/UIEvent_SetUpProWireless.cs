using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the wireless setup modal.
    /// </summary>
    public class UIEvent_SetUpProWireless : BaseEvent
    {
        public UIEvent_SetUpProWireless()
        { }
    }
}
