using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the motor to show the calibration menu for.
    /// </summary>
    public class UIEvent_ShowBoltCalibration : BaseEvent
    {
        public Motor motor { get; }

        public UIEvent_ShowBoltCalibration(Motor motor)
        {
            this.motor = motor;
        }
    }
}
