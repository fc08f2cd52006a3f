using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the board model and PCA choice picked for a controller's firmware upload.
    /// </summary>
    public class UIEvent_SelectedDriverFirmwareUploadType : BaseEvent
    {
        public HardwareArduinoLoader.BoardModel model { get; }
        public bool includePCA { get; }
        public SerialController serialController { get; }

        public UIEvent_SelectedDriverFirmwareUploadType(HardwareArduinoLoader.BoardModel model, bool includePCA, SerialController serialController)
        {
            this.model = model;
            this.includePCA = includePCA;
            this.serialController = serialController;
        }
    }
}
