using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the export audio modal.
    /// </summary>
    public class UIEvent_HideExportAudioModal : BaseEvent
    {
        public UIEvent_HideExportAudioModal()
        { }
    }
}
