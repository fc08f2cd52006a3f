using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when an undo checkpoint starts, so undo and redo work on its own stacks.
    /// </summary>
    public class UndoCheckpointBegan : BaseEvent
    {
        public UndoCheckpointBegan()
        { }
    }
}
