using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the export modal.
    /// </summary>
    public class UIEvent_ShowExportModal : BaseEvent
    {
        public UIEvent_ShowExportModal()
        { }
    }
}
