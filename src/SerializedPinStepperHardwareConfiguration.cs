/*
 * Stepper driven directly through four pins. The pins are added to the step limits and speed for
 * copying, equivalence and pin listing.
 */
using System.Collections.Generic;

public class SerializedPinStepperHardwareConfiguration : SerializedStepperHardwareConfiguration
{
	public int Pin0;
	public int Pin1;
	public int Pin2;
	public int Pin3;

	/// <summary>
	/// Pins come back in Pin0 to Pin3 order; collision checks only test membership, so order does
	/// not matter there.
	/// </summary>
	public override List<int> GetPins()
	{
		return new List<int>() { Pin0, Pin1, Pin2, Pin3 };
	}

	public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
	{
		base.DeepCopyOntoClone(clone);
		((SerializedPinStepperHardwareConfiguration)clone).Pin0 = this.Pin0;
		((SerializedPinStepperHardwareConfiguration)clone).Pin1 = this.Pin1;
		((SerializedPinStepperHardwareConfiguration)clone).Pin2 = this.Pin2;
		((SerializedPinStepperHardwareConfiguration)clone).Pin3 = this.Pin3;
	}

	/// <summary>
	/// All four pins must match in position; the same pins in a different order are not equivalent.
	/// </summary>
	public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
	{
		if (!base.IsEquivilent(other))
		{
			return false;
		}

		if (((SerializedPinStepperHardwareConfiguration)other).Pin0 != this.Pin0)
		{
			return false;
		}

		if (((SerializedPinStepperHardwareConfiguration)other).Pin1 != this.Pin1)
		{
			return false;
		}

		if (((SerializedPinStepperHardwareConfiguration)other).Pin2 != this.Pin2)
		{
			return false;
		}

		if (((SerializedPinStepperHardwareConfiguration)other).Pin3 != this.Pin3)
		{
			return false;
		}

		return true;
	}

	public override SerializedMotorHardwareConfiguration CreateClone()
	{
		return new SerializedPinStepperHardwareConfiguration();
	}
}
