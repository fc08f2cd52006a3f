/*
 * Shared base for the trigger, on/off and curved event casters. It stores the identifier and an
 * optional hardware pin. Every subclass gets the same deregister intent and a SerialEventCaster as
 * its effector, and supplies only its own description and register intent.
 */
namespace CalveVan {
    public abstract class EventCasterHardwareConfiguration : ISerialHardwareConfiguration {

        public readonly string identifierString;
        public readonly int? hardwarePin;

        public abstract string GetDescription();

        public abstract ICommandIntent GetRegisterCommandIntent();
  
        public string GetIdentifier() {
            return identifierString;
        }

        public virtual ICommandIntent GetDeregisterCommandIntent() {
            return new CommandIntent_DeregisterEffector(this);
        }
        public ISerialEffector CreateEffector(SerialController controller) {
            return new SerialEventCaster(this, controller);
        }
        public EventCasterHardwareConfiguration(string identifierString, int? hardwarePin) {
            this.identifierString = identifierString;
            this.hardwarePin = hardwarePin;
        }


    }
}
