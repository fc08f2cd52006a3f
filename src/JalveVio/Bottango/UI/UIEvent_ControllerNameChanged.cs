using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the controller that was renamed and its new name.
    /// </summary>
    public class UIEvent_ControllerNameChanged : BaseEvent
    {
        public SerialController controller { get; }
        public string Name { get; }

        public UIEvent_ControllerNameChanged(SerialController controller, string Name)
        {
            this.controller = controller;
            this.Name = Name;
        }
    }
}
