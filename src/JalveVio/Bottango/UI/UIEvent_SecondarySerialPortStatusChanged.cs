using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a controller, its secondary port and that port's new status.
    /// </summary>
    public class UIEvent_SecondarySerialPortStatusChanged : BaseEvent
    {
        public SerialController peerController { get; }
        public string portName { get; }
        public SerialControllerStatus status { get; }

        public UIEvent_SecondarySerialPortStatusChanged(SerialController peerController, string portName, SerialControllerStatus status)
        {
            this.peerController = peerController;
            this.portName = portName;
            this.status = status;
        }
    }
}
