/*
 * Describes a servo reached through an I2C address and a pin. The servo base class takes the PWM
 * range, speed and start PWM, and this type supplies the identifier, label and register intent.
 */
using System;

namespace CalveVan
{
    public class I2CServoHardwareConfiguration : ServoHardwareConfiguration
    {
        public readonly int I2CAddress;
        public readonly int Pin;

        public I2CServoHardwareConfiguration(int address, int pin, int minPwm, int maxPwm, int maxSpeed, Func<int> startPwm) : base(minPwm, maxPwm, maxSpeed, startPwm)
        {
            I2CAddress = address;
            Pin = pin;
        }

        #region ISerialHardwareConfiguration


        public override string GetIdentifier()
        {
            // The address and pin digits are joined with no separator, so address 64 and pin 3
            // give "643".
            return I2CAddress.ToString(System.Globalization.CultureInfo.InvariantCulture) + Pin.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        public override string GetDescription()
        {
            return "I2C Servo: " + I2CAddress.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Pin.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }    

        public override ICommandIntent GetRegisterCommandIntent()
        {
            return new CommandIntent_RegisterI2CServo(this);
        }

        #endregion
    }
}
