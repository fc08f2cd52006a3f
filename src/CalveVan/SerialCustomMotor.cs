/*
 * Effector for a custom motor. It uses the base class's curve handling and adds in-place updates
 * of signal range and speed.
 */
using UnityEngine;

namespace CalveVan {
    public class SerialCustomMotor : AbstractSerialEffector, ISerialEffector {
        private CustomMotorHardwareConfiguration _CustomMotorHardwareConfiguration;
        public override ISerialHardwareConfiguration HardwareConfiguration { get { return _CustomMotorHardwareConfiguration; } }

        public SerialCustomMotor(CustomMotorHardwareConfiguration configuration, SerialController controller)
            : base(controller) {
            Utils.AssertThat(configuration != null, "SerialCustomMotor _IT_SPAC_Start_0004");
            _CustomMotorHardwareConfiguration = configuration;
        }

        public override string GetDescription() {
            return HardwareConfiguration.GetDescription();
        }

        /// <summary>
        /// Copies the signal range and speed into the existing configuration object rather than
        /// replacing the reference. The identifier and StartSignal are therefore kept, and anyone
        /// holding that object sees the new values. The assertions first require the incoming
        /// object to be a CustomMotorHardwareConfiguration.
        /// </summary>
        public override void UpdateHardwareConfiguration(ISerialHardwareConfiguration configuration) {
            Utils.AssertThat(configuration != null, "");
            Utils.AssertThat(_CustomMotorHardwareConfiguration != null, "");
            Utils.AssertThat(configuration is CustomMotorHardwareConfiguration, "");

            _CustomMotorHardwareConfiguration.MinSignal = (configuration as CustomMotorHardwareConfiguration).MinSignal;
            _CustomMotorHardwareConfiguration.MaxSignal = (configuration as CustomMotorHardwareConfiguration).MaxSignal;
            _CustomMotorHardwareConfiguration.MaxSpeed = (configuration as CustomMotorHardwareConfiguration).MaxSpeed;
        }
    }

}
