using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when undo was disabled.
    /// </summary>
    public class UIEvent_UndoDisabled : BaseEvent
    {
        public UIEvent_UndoDisabled()
        { }
    }
}
