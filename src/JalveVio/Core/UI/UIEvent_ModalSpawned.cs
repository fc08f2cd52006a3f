using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent when a modal was spawned.
    /// </summary>
    public class UIEvent_ModalSpawned : BaseEvent
    {
        public UIEvent_ModalSpawned()
        { }
    }
}
