using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent when a modal was despawned.
    /// </summary>
    public class UIEvent_ModalDespawned : BaseEvent
    {
        public UIEvent_ModalDespawned()
        { }
    }
}
