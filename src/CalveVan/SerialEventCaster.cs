/*
 * A single effector class serves the trigger, on/off and curved event casters, because
 * EventCasterHardwareConfiguration.CreateEffector builds this class for all of them.
 */
using UnityEngine;

namespace CalveVan {
    public class SerialEventCaster : AbstractSerialEffector, ISerialEffector {
        private EventCasterHardwareConfiguration _eventCasterHardwareConfiguration;
        public override ISerialHardwareConfiguration HardwareConfiguration { get { return _eventCasterHardwareConfiguration; } }

        public SerialEventCaster(EventCasterHardwareConfiguration configuration, SerialController controller)
            : base(controller) {
            Utils.AssertThat(configuration != null, "SerialOnOffLampEffector _IT_SPAC_Start_0004");
            _eventCasterHardwareConfiguration = configuration;
        }

        public override string GetDescription() {
            return HardwareConfiguration.GetDescription();
        }

        /// <summary>
        /// Left empty, so an event caster keeps the configuration it was constructed with.
        /// </summary>
        public override void UpdateHardwareConfiguration(ISerialHardwareConfiguration configuration) {
            // nada
        }
    }

}
