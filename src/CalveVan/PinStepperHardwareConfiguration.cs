/*
 * Describes a stepper driven by four pins. It passes the step limits, speed and start offset to
 * the stepper base class and yields its label, identifier and register intent.
 */
using System;

namespace CalveVan
{
    public class PinStepperHardwareConfiguration : StepperHardwareConfiguration
    {
        public readonly int Pin0;
        public readonly int Pin1;
        public readonly int Pin2;
        public readonly int Pin3;

        public PinStepperHardwareConfiguration(int pin0, int pin1, int pin2, int pin3, int maxCounterSteps, int maxClockSteps, int maxSpeed, Func<int> StartStepOffset) : base(maxCounterSteps, maxClockSteps, maxSpeed, StartStepOffset)
        {
            Pin0 = pin0;
            Pin1 = pin1;
            Pin2 = pin2;
            Pin3 = pin3;
        }

        public override string GetDescription()
        {
            return "Pin stepper " + Pin0.ToString() + " " + Pin1.ToString() + " " + Pin2.ToString() + " " + Pin3.ToString();
        }

        /// <summary>
        /// Only the first pin forms the identifier, so pins 2, 3, 4, 5 give "2"; the other three
        /// pins appear only in the description.
        /// </summary>
        public override string GetIdentifier()
        {
            return Pin0.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public override ICommandIntent GetRegisterCommandIntent()
        {
            return new CommandIntent_RegisterPinStepper(this);
        }
    }
}
