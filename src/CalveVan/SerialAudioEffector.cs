/*
 * Effector for audio events. It uses the base class's curve handling unchanged and exposes its
 * AudioEffectorHardwareConfiguration as the hardware configuration.
 */
namespace CalveVan {
    public class SerialAudioEffector : AbstractSerialEffector, ISerialEffector {
        private AudioEffectorHardwareConfiguration _audioEffectorHardwareConfiguration;
        public override ISerialHardwareConfiguration HardwareConfiguration { get { return _audioEffectorHardwareConfiguration; } }

        public SerialAudioEffector(AudioEffectorHardwareConfiguration configuration, SerialController controller)
            : base(controller) {
            Utils.AssertThat(configuration != null, "SerialAudioEffector _IT_SPAC_Start_0004");
            _audioEffectorHardwareConfiguration = configuration;
        }

        public override string GetDescription() {
            return HardwareConfiguration.GetDescription();
        }

        /// <summary>
        /// Left empty, so the configuration passed at construction is never changed by parameter
        /// updates.
        /// </summary>
        public override void UpdateHardwareConfiguration(ISerialHardwareConfiguration configuration) {
           // nothing
        }
    }

}
