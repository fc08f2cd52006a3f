/*
 * Holds a custom motor's serialized state: an identifier string and an integer signal range,
 * exposed to the base as MinSignal and MaxSignal. The clone and equivalence overrides extend the
 * base versions with these three fields, casting the other object to this type.
 */
using System.Collections.Generic;

public class SerializedCustomMotorHardwareConfiguration : SerializedMotorHardwareConfiguration
{
    public string identifier;

    public int minSignal;
    public int maxSignal;

    /// <summary>
    /// Each call returns a new empty list, so no pins are reported for this configuration.
    /// </summary>
    public override List<int> GetPins()
    {
        return new List<int>();
    }

    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);

        (clone as SerializedCustomMotorHardwareConfiguration).identifier = identifier;
        (clone as SerializedCustomMotorHardwareConfiguration).minSignal = minSignal;
        (clone as SerializedCustomMotorHardwareConfiguration).maxSignal = maxSignal;
    }

    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        if (!base.IsEquivilent(other)) return false;
        // Equality also requires the same identifier and the same bounds, compared after the base
        // check.
        if ((other as SerializedCustomMotorHardwareConfiguration).identifier != identifier) return false;
        if ((other as SerializedCustomMotorHardwareConfiguration).minSignal != minSignal) return false;
        if ((other as SerializedCustomMotorHardwareConfiguration).maxSignal != maxSignal) return false;

        return true;
    }

    public override SerializedMotorHardwareConfiguration CreateClone()
    {
        return new SerializedCustomMotorHardwareConfiguration();
    }

    public override int MinSignal { get { return minSignal; } }
    public override int MaxSignal { get { return maxSignal; } }
}
