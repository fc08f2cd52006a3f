using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent when the first modal was opened.
    /// </summary>
    public class UIEvent_ModalStackStarted : BaseEvent
    {
        public UIEvent_ModalStackStarted()
        { }
    }
}
