using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the controller to show the connection type modal for.
    /// </summary>
    public class UIEvent_ShowDriverConnectionTypeModal : BaseEvent
    {
        public SerialController controller { get; }

        public UIEvent_ShowDriverConnectionTypeModal(SerialController controller)
        {
            this.controller = controller;
        }
    }
}
