/*
 * Effector for a stepper motor, created by StepperHardwareConfiguration.CreateEffector. It uses
 * the base class's curve handling and adds in-place updates of step limits and speed.
 */
using UnityEngine;

namespace CalveVan {
    public class SerialStepper : AbstractSerialEffector, ISerialEffector {
		private StepperHardwareConfiguration _stepperHardwareConfiguration;
        public override ISerialHardwareConfiguration HardwareConfiguration { get { return _stepperHardwareConfiguration; } }

        public SerialStepper(StepperHardwareConfiguration effector, SerialController controller) : base(controller) {
			Utils.AssertThat(effector != null, "SerialStepper _IT_SPAC_Start_0004");
			_stepperHardwareConfiguration = effector;
        }

		public override string GetDescription() {
            return HardwareConfiguration.GetDescription();
        }

        /// <summary>
        /// Copies both step limits and the speed into the existing configuration object, so
        /// StartStepOffset and the identifier are kept. The incoming object must be a
        /// StepperHardwareConfiguration.
        /// </summary>
        public override void UpdateHardwareConfiguration(ISerialHardwareConfiguration configuration) {
            Utils.AssertThat(configuration != null, "_IT_SPAC_UpdateServoParams");
            Utils.AssertThat(_stepperHardwareConfiguration != null, "_IT_SPAC_UpdateServoParams");
            Utils.AssertThat(configuration is StepperHardwareConfiguration, "_IT_SPAC_UpdateServoParams");

            _stepperHardwareConfiguration.MaxCounterSteps = (configuration as StepperHardwareConfiguration).MaxCounterSteps;
            _stepperHardwareConfiguration.MaxClockSteps = (configuration as StepperHardwareConfiguration).MaxClockSteps;
            _stepperHardwareConfiguration.MaxSpeed = (configuration as StepperHardwareConfiguration).MaxSpeed;
            
        }
    }
}
