/*
 * Abstract configuration for PWM servos. Subclasses supply the description, identifier and
 * register intent, while every servo shares the same deregister intent and gets a SerialServo as
 * its effector.
 */
using System;

namespace CalveVan {
    public abstract class ServoHardwareConfiguration : ISerialHardwareConfiguration {

		/// <summary>
		/// These limits are mutable so SerialServo can update them in place; StartPWM is fixed at
		/// construction.
		/// </summary>
		public int MinPwm;
		public int MaxPwm;
        public int MaxSpeed;
        public readonly Func<int> StartPWM;

		public abstract string GetDescription();

		public abstract string GetIdentifier();

		public abstract ICommandIntent GetRegisterCommandIntent();


		public ServoHardwareConfiguration(int minPwm, int maxPwm, int maxSpeed, Func<int> startPwm) {
			MinPwm = minPwm;
			MaxPwm = maxPwm;
			StartPWM = startPwm;
			MaxSpeed = maxSpeed;
		}

        public virtual ICommandIntent GetDeregisterCommandIntent() {
            return new CommandIntent_DeregisterEffector(this);
        }

        public ISerialEffector CreateEffector(SerialController controller) {
            return new SerialServo(this, controller);
        }
    }

}
