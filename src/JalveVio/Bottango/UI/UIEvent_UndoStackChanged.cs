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
        /// The other names are the same three under the names some views use; Cleared and
        /// SimulationReset are never sent by the undo stack.
        /// </summary>
        public enum StackChangeType
        {
            Added,
            Apply,
            Revert,
            Cleared,
            SimulationReset,
            Push = Added,
            Do = Added,
            Redo = Apply,
            Undo = Revert,
            Undone = Revert,
            UndoPerformed = Revert,
            Removal = Revert
        }

        public static class ChangeType
        {
            public const StackChangeType Pushed = StackChangeType.Added;
            public const StackChangeType NewlyStoredCommand = StackChangeType.Added;
        }

        public static class StackChangReason
        {
            public const StackChangeType StateAdded = StackChangeType.Added;
        }

        public static class UndoStackChangeType
        {
            public const StackChangeType UserDo = StackChangeType.Added;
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
