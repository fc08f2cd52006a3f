using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the external time settings modal.
    /// </summary>
    public class UIEvent_HideExternalTimeSettingsModal : BaseEvent
    {
        public UIEvent_HideExternalTimeSettingsModal()
        { }
    }
}
