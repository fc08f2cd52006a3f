/*
 * Configuration for an event caster driven by curves. It adds a maximum speed and a start-value
 * callback to the base identifier and pin. Its register intent is built from this object, and the
 * base class creates a SerialEventCaster for it.
 */
using System;

namespace CalveVan {
    public class CurvedEventCasterHardwareConfiguration : EventCasterHardwareConfiguration {
        public readonly float maxSpeed;

        public readonly Func<float> startMovement;

        public CurvedEventCasterHardwareConfiguration(string identifierString, float maxSpeed, int? hardwarePin, Func<float> getStartMovement) : base(identifierString, hardwarePin)  {
            this.maxSpeed = maxSpeed;
            this.startMovement = getStartMovement;
        }


        public override string GetDescription() {
            return "Curved Event " + GetIdentifier();
        }

        public override ICommandIntent GetRegisterCommandIntent() {
            return new CommandIntent_RegisterCurvedEventCaster(this);
        }
    }
}
