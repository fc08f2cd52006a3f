/*
 * Configuration for a trigger event caster. It adds the fireIsHigh flag to the base identifier and
 * pin, and its register intent is built from this object.
 */
namespace CalveVan {
    public class TriggerEventCasterHardwareConfiguration : EventCasterHardwareConfiguration {
        public readonly bool fireIsHigh = true;

        public TriggerEventCasterHardwareConfiguration(string identifierString, int? hardwarePin, bool fireIsHigh) : base(identifierString, hardwarePin)  {
            this.fireIsHigh = fireIsHigh;
        }


        public override string GetDescription() {
            return "Trigger Event " + GetIdentifier();
        }

        public override ICommandIntent GetRegisterCommandIntent() {
            return new CommandIntent_RegisterTriggerEventCaster(this);
        }
    }
}
