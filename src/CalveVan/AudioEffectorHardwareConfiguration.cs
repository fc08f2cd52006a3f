/*
 * Configuration for an audio event effector. It holds an identifier, a hash and the associated
 * BotMediaEffector, and it creates a SerialAudioEffector.
 */
namespace CalveVan {
    public class AudioEffectorHardwareConfiguration : ISerialHardwareConfiguration {
        public string GetDescription() {
            return "Audio Event " + GetIdentifier();
        }

        public readonly string identifier;
        public readonly string hash;



        public readonly BotMediaEffector associatedEffector; 

        

        public string GetIdentifier() {
            return identifier;
        }

        /// <summary>
        /// The register intent gets both this configuration and the associated media effector.
        /// </summary>
        public ICommandIntent GetRegisterCommandIntent() {
            return new CommandIntent_RegisterAudioEffector(this, associatedEffector);
        }

        public virtual ICommandIntent GetDeregisterCommandIntent() {
            return new CommandIntent_DeregisterEffector(this);
        }
        public ISerialEffector CreateEffector(SerialController controller) {
            return new SerialAudioEffector(this, controller);
        }

        public AudioEffectorHardwareConfiguration(string identifier, string hash, BotMediaEffector associatedEffector) {
            this.identifier = identifier;
            this.hash = hash;
            this.associatedEffector = associatedEffector;
        }


    }

}
