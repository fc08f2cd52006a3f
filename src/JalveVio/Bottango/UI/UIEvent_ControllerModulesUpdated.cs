using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the controller whose modules were updated.
    /// </summary>
    public class UIEvent_ControllerModulesUpdated : BaseEvent
    {
        public SerialController serialController { get; }

        public UIEvent_ControllerModulesUpdated(SerialController serialController)
        {
            this.serialController = serialController;
        }
    }
}
