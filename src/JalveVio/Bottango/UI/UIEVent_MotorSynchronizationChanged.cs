using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a motor and whether it is now synchronized with its hardware.
    /// </summary>
    public class UIEVent_MotorSynchronizationChanged : BaseEvent
    {
        public Motor motor { get; }
        public bool isSynchronized { get; }

        public UIEVent_MotorSynchronizationChanged(Motor motor, bool isSynchronized)
        {
            this.motor = motor;
            this.isSynchronized = isSynchronized;
        }
    }
}
