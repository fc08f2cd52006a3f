using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the controller whose connection type changed.
    /// </summary>
    public class UIEvent_DriverConnectionTypeChanged : BaseEvent
    {
        public SerialController controller { get; }

        public UIEvent_DriverConnectionTypeChanged(SerialController controller)
        {
            this.controller = controller;
        }
    }
}
