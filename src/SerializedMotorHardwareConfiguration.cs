/*
 * Serializable base for motor hardware settings. It holds the maximum speed, declares pins and
 * signal bounds for subclasses, and defines the clone pattern where CreateClone makes an empty
 * object of the same type and DeepCopyOntoClone fills it along the inheritance chain.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public abstract class SerializedMotorHardwareConfiguration
{
    public abstract List<int> GetPins();
    public virtual int? GetI2CAddress()
    {
        return null;
    }

    public int MaxSpeed;

    public virtual void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        clone.MaxSpeed = this.MaxSpeed;
    }

    /// <summary>
    /// Configurations of different runtime types are never equivalent, which lets subclasses cast
    /// other after calling this.
    /// </summary>
    public virtual bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        if (other.GetType() != this.GetType())
        {
            return false;
        }

        if (other.MaxSpeed != this.MaxSpeed)
        {
            return false;
        }

        return true;
    }

    public abstract SerializedMotorHardwareConfiguration CreateClone();

    /// <summary>
    /// Signal bounds are derived from subclass fields and are left out of JSON.
    /// </summary>
    [JsonIgnore]
    public abstract int MinSignal { get; }
    [JsonIgnore]
    public abstract int MaxSignal { get; }
}
