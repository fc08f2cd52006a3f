/*
 * Effector for a PWM servo, created by ServoHardwareConfiguration.CreateEffector. It uses the base
 * class's curve handling and adds in-place updates of the PWM range and speed.
 */
using UnityEngine;

namespace CalveVan {
    public class SerialServo : AbstractSerialEffector, ISerialEffector {
		private ServoHardwareConfiguration _ServoHardwareConfiguration;
        public override ISerialHardwareConfiguration HardwareConfiguration { get { return _ServoHardwareConfiguration; } }

        public SerialServo(ServoHardwareConfiguration configuration, SerialController controller) : base(controller) {
			Utils.AssertThat(configuration != null, "SerialServo _IT_SPAC_Start_0004");
			_ServoHardwareConfiguration = configuration;
		}

		public override string GetDescription() {
            return HardwareConfiguration.GetDescription();
        }

        /// <summary>
        /// Copies MinPwm, MaxPwm and MaxSpeed into the existing configuration object, so StartPWM
        /// and the subclass-specific identifier are kept. The incoming object must be a
        /// ServoHardwareConfiguration.
        /// </summary>
        public override void UpdateHardwareConfiguration(ISerialHardwareConfiguration configuration) {

            Utils.AssertThat(configuration != null, "_IT_SPAC_UpdateServoParams");
            Utils.AssertThat(_ServoHardwareConfiguration != null, "_IT_SPAC_UpdateServoParams");
            Utils.AssertThat(configuration is ServoHardwareConfiguration, "_IT_SPAC_UpdateServoParams");

            _ServoHardwareConfiguration.MinPwm = (configuration as ServoHardwareConfiguration).MinPwm;
            _ServoHardwareConfiguration.MaxPwm = (configuration as ServoHardwareConfiguration).MaxPwm;
            _ServoHardwareConfiguration.MaxSpeed = (configuration as ServoHardwareConfiguration).MaxSpeed;
        }
    }

}
