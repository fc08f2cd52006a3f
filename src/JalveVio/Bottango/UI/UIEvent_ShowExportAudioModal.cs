using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the export audio modal.
    /// </summary>
    public class UIEvent_ShowExportAudioModal : BaseEvent
    {
        public UIEvent_ShowExportAudioModal()
        { }
    }
}
