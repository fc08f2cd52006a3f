using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the controller whose firmware upload ended.
    /// </summary>
    public class UIEvent_FirmwareUploadEnded : BaseEvent
    {
        public SerialController serialController { get; }

        public UIEvent_FirmwareUploadEnded(SerialController serialController)
        {
            this.serialController = serialController;
        }
    }
}
