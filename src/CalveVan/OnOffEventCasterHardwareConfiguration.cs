/*
 * Configuration for an on/off event caster whose start state comes from the getStartOn callback.
 * It adds that callback, a description and its own register intent to the base event caster.
 */
using System;

namespace CalveVan {
    public class OnOffEventCasterHardwareConfiguration : EventCasterHardwareConfiguration {
        public Func<bool> getStartOn;

        public OnOffEventCasterHardwareConfiguration(string identifierString, int? hardwarePin, Func<bool> getStartOn) : base(identifierString, hardwarePin)  {
            this.getStartOn = getStartOn;
        }

        public override string GetDescription() {
            return "On Off Event " + GetIdentifier();
        }

        public override ICommandIntent GetRegisterCommandIntent() {
            return new CommandIntent_RegisterOnOffEventCaster(this);
        }
    }
}
