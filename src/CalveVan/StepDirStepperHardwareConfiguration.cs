/*
 * Describes a stepper driven by a step pin and a direction pin, with a flag for which direction
 * level means clockwise. The step limits, speed and start offset go to the stepper base class.
 */
using System;

namespace CalveVan
{
    public class StepDirStepperHardwareConfiguration : StepperHardwareConfiguration
    {
        public readonly int StepPin;
        public readonly int DirPin;
        public readonly bool ClockwiseIsLow;

        public StepDirStepperHardwareConfiguration(int stepPin, int dirPin, bool clockwiseIsLow, int maxCounterSteps, int maxClockSteps, int maxSpeed, Func<int> StartStepOffset) : base(maxCounterSteps, maxClockSteps, maxSpeed, StartStepOffset)
        {
            StepPin = stepPin;
            DirPin = dirPin;
            ClockwiseIsLow = clockwiseIsLow;
        }

        public override string GetDescription()
        {
            return "Step Dir Stepper. step " + StepPin.ToString() + " dir " + DirPin.ToString();
        }

        public override string GetIdentifier()
        {
            // The step pin alone is the identifier, so step 3 and dir 4 give "3".
            return StepPin.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public override ICommandIntent GetRegisterCommandIntent()
        {
            return new CommandIntent_RegisterStepDirStepper(this);
        }
    }
}
