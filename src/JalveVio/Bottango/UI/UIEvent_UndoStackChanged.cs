using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the command that entered or moved on the undo stacks, how it moved, and the stacks' state after.
    /// </summary>
    public class UIEvent_UndoStackChanged : BaseEvent
    {
        /// <summary>
        /// Added: a new command was stored. Apply: a command was redone. Revert: a command was undone.
        /// </summary>
        public enum StackChangeType
        {
            Added,
            Apply,
            Revert
        }

        public ICommandState commandState { get; }
        public StackChangeType stackChangeType { get; }
        public bool undoAvailable { get; }
        public bool redoAvailable { get; }
        public bool effectsWriteStatus { get; }

        public UIEvent_UndoStackChanged(ICommandState commandState, StackChangeType stackChangeType, bool undoAvailable, bool redoAvailable, bool effectsWriteStatus)
        {
            this.commandState = commandState;
            this.stackChangeType = stackChangeType;
            this.undoAvailable = undoAvailable;
            this.redoAvailable = redoAvailable;
            this.effectsWriteStatus = effectsWriteStatus;
        }
    }
}
