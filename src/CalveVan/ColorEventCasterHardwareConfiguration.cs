/*
 * Describes a color event caster identified by a string, with a delegate that supplies its
 * starting color when called, and builds the command intent that registers it.
 */
using System;
using UnityEngine;

namespace CalveVan
{
    public class ColorEventCasterHardwareConfiguration : EventCasterHardwareConfiguration
    {
        public readonly Func<Color> startColor;

        public ColorEventCasterHardwareConfiguration(string identifierString, Func<Color> getStartColor) : base(identifierString, null)
        {
            startColor = getStartColor;
        }

        public override string GetDescription()
        {
            return "Color Event " + GetIdentifier();
        }

        public override ICommandIntent GetRegisterCommandIntent()
        {
            return new CommandIntent_RegisterColorEventCaster(this);
        }
    }
}
