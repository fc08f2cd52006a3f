using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when an undo checkpoint is cleared and the main history is active again.
    /// </summary>
    public class UndoCheckpointEnded : BaseEvent
    {
        public UndoCheckpointEnded()
        { }
    }
}
