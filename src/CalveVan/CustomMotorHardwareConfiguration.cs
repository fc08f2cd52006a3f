/*
 * Configuration for a custom motor: a signal range, a maximum speed, a callback that gives the
 * start signal, and an identifier. It creates a SerialCustomMotor and builds its register and
 * deregister intents from itself.
 */
using System;

namespace CalveVan {
    public class CustomMotorHardwareConfiguration : ISerialHardwareConfiguration {
		/// <summary>
		/// The range and speed fields are mutable so that
		/// SerialCustomMotor.UpdateHardwareConfiguration can copy new values into this instance;
		/// StartSignal and the identifier cannot change.
		/// </summary>
		public int MinSignal;
		public int MaxSignal;
        public int MaxSpeed;

        public readonly Func<int> StartSignal;
        public readonly string identifierString;

        

		public CustomMotorHardwareConfiguration(string identifierString, int minSignal, int maxSignal, int maxSpeed, Func<int> startSignal)
        {
            MinSignal = minSignal;
            MaxSignal = maxSignal;
            StartSignal = startSignal;
            MaxSpeed = maxSpeed;
            this.identifierString = identifierString;
        }
        public ISerialEffector CreateEffector(SerialController controller)
        {
            return new SerialCustomMotor(this, controller);
        }

        public ICommandIntent GetDeregisterCommandIntent()
        {
            return new CommandIntent_DeregisterEffector(this);
        }

        public string GetDescription() {
         return "Custom Motor " + GetIdentifier();
        }

        public string GetIdentifier()
        {
            return identifierString;
        }

        public ICommandIntent GetRegisterCommandIntent()
        {
            return new CommandIntent_RegisterCustomMotor(this); 
        }
    }
}
