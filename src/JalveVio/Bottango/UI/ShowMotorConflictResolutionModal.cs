using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to open the modal that resolves a home conflict between the selected joint and its motor.
    /// </summary>
    public class ShowMotorConflictResolutionModal : BaseEvent
    {
        public ShowMotorConflictResolutionModal()
        { }
    }
}
