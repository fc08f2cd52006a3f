using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the export modal.
    /// </summary>
    public class UIEvent_HideExportModal : BaseEvent
    {
        public UIEvent_HideExportModal()
        { }
    }
}
