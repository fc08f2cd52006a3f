using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the edit instance to show the control input selection modal for.
    /// </summary>
    public class UIEvent_ShowControlInputSelectionModal : BaseEvent
    {
        public LiveControlMapEditInstance editInstance { get; }

        public UIEvent_ShowControlInputSelectionModal(LiveControlMapEditInstance editInstance)
        {
            this.editInstance = editInstance;
        }
    }
}
