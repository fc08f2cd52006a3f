using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to close the motor home conflict resolution modal.
    /// </summary>
    public class HideMotorConflictResolutionModal : BaseEvent
    {
        public HideMotorConflictResolutionModal()
        { }
    }
}
