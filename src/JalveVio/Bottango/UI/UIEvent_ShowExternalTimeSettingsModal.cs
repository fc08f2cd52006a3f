using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the external time settings modal.
    /// </summary>
    public class UIEvent_ShowExternalTimeSettingsModal : BaseEvent
    {
        public UIEvent_ShowExternalTimeSettingsModal()
        { }
    }
}
