using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when undo was enabled again.
    /// </summary>
    public class UIEvent_UndoEnabled : BaseEvent
    {
        public UIEvent_UndoEnabled()
        { }
    }
}
