using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the data of the generic modal to show.
    /// </summary>
    public class UIEvent_ShowGenericModal : BaseEvent
    {
        public GenericModalData modalData { get; }

        public UIEvent_ShowGenericModal(GenericModalData modalData)
        {
            this.modalData = modalData;
        }
    }
}
