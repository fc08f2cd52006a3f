using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent when the last open modal was closed.
    /// </summary>
    public class UIEvent_ModalStackEnded : BaseEvent
    {
        public UIEvent_ModalStackEnded()
        { }
    }
}
