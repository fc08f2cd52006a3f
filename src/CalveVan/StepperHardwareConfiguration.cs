/*
 * Abstract configuration for steppers. Subclasses supply the description, identifier and register
 * intent, while every stepper shares the same deregister intent and gets a SerialStepper as its
 * effector.
 */
using System;

namespace CalveVan {
    public abstract class StepperHardwareConfiguration : ISerialHardwareConfiguration {
        
		/// <summary>
		/// These limits are mutable so SerialStepper can update them in place; StartStepOffset is
		/// fixed at construction.
		/// </summary>
		public int MaxCounterSteps;
		public int MaxClockSteps;
        public int MaxSpeed;
		public readonly Func<int> StartStepOffset;

		public abstract string GetDescription();
		
		public abstract string GetIdentifier();
		
		public abstract ICommandIntent GetRegisterCommandIntent();


		public StepperHardwareConfiguration(int maxCounterSteps, int maxClockSteps, int maxSpeed, Func<int> StartStepOffset) {
			MaxCounterSteps = maxCounterSteps;
			MaxClockSteps = maxClockSteps;
			MaxSpeed = maxSpeed;
			this.StartStepOffset = StartStepOffset;
		}

		public ISerialEffector CreateEffector(SerialController controller) {
			return new SerialStepper(this, controller);
		}

        public virtual ICommandIntent GetDeregisterCommandIntent() {
            return new CommandIntent_DeregisterEffector(this);
        }
	}
}
