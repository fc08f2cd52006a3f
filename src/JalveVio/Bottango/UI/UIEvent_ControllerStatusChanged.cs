/*
 * Event data pairing a serial controller with the status it just took. Both values are stored as
 * given.
 */
using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a controller and its new status.
    /// </summary>
    public class UIEvent_ControllerStatusChanged : BaseEvent
    {
        public SerialController serialController { get; }
        public SerialControllerStatus status { get; }

        public UIEvent_ControllerStatusChanged(SerialController serialController, SerialControllerStatus status)
        {
            this.serialController = serialController;
            this.status = status;
        }
    }
}
