/*
 * Servo driven from a single pin; it adds that pin to the servo PWM bounds and speed for copying
 * and equivalence.
 */
using System.Collections.Generic;

public class SerializedPinServoHardwareConfiguration : SerializedServoHardwareConfiguration
{
	public int Pin;

	public override List<int> GetPins()
	{
		return new List<int>() { Pin };
	}

	public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
	{
		base.DeepCopyOntoClone(clone);
		((SerializedPinServoHardwareConfiguration)clone).Pin = this.Pin;
	}

	/// <summary>
	/// Equivalent only if the base fields match and the pin is the same.
	/// </summary>
	public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
	{
		if (!base.IsEquivilent(other))
		{
			return false;
		}

		if (((SerializedPinServoHardwareConfiguration)other).Pin != this.Pin)
		{
			return false;
		}

		return true;
	}

	public override SerializedMotorHardwareConfiguration CreateClone()
	{
		return new SerializedPinServoHardwareConfiguration();
	}
}
