/*
 * Describes a servo driven from one pin; the PWM range, speed and start PWM go to the servo base
 * class, and the pin alone forms the identifier.
 */
using System;

namespace CalveVan
{
    public class PinServoHardwareConfiguration : ServoHardwareConfiguration
    {
        public readonly int Pin;

        public PinServoHardwareConfiguration(int pin, int minPwm, int maxPwm, int maxSpeed, Func<int> startPwm) : base(minPwm, maxPwm, maxSpeed, startPwm)
        {
            Pin = pin;
        }

        #region ISerialHardwareConfiguration


        public override string GetIdentifier()
        {
            return Pin.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        public override string GetDescription()
        {
            // The label reads "Pin Servo 9" for pin 9.
            return "Pin Servo " + Pin.ToString();
        }  

        public override ICommandIntent GetRegisterCommandIntent()
        {
            return new CommandIntent_RegisterPinServo(this);
        }

        #endregion
    }
}
