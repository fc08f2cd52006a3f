using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the controller for which a firmware upload type is to be chosen.
    /// </summary>
    public class UIEvent_BeginSelectArduinoUploadType : BaseEvent
    {
        public SerialController controller { get; }

        public UIEvent_BeginSelectArduinoUploadType(SerialController controller)
        {
            this.controller = controller;
        }
    }
}
