using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the controller whose MAC address was updated.
    /// </summary>
    public class UIEvent_ControllerMacAddressUpdated : BaseEvent
    {
        public SerialController serialController { get; }

        public UIEvent_ControllerMacAddressUpdated(SerialController serialController)
        {
            this.serialController = serialController;
        }
    }
}
