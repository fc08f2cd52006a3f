using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the controller that was selected.
    /// </summary>
    public class UIEvent_ControllerSelected : BaseEvent
    {
        public SerialController controller { get; }

        public UIEvent_ControllerSelected(SerialController controller)
        {
            this.controller = controller;
        }
    }
}
