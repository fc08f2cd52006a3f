/*
 * Stepper driven through a step pin and a direction pin, with a flag for which direction level
 * means clockwise. These fields join the step limits and speed in copying and equivalence.
 */
using System.Collections.Generic;

public class SerializedStepDirStepperHardwareConfiguration : SerializedStepperHardwareConfiguration
{
	public int StepPin;
	public int DirPin;
	public bool ClockwiseIsLow;

	/// <summary>
	/// Only step and direction pins are reported, so collision checks consider just these two.
	/// </summary>
	public override List<int> GetPins()
	{
		return new List<int>() { StepPin, DirPin };
	}

	public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
	{
		base.DeepCopyOntoClone(clone);
		((SerializedStepDirStepperHardwareConfiguration)clone).StepPin = this.StepPin;
		((SerializedStepDirStepperHardwareConfiguration)clone).DirPin = this.DirPin;
		((SerializedStepDirStepperHardwareConfiguration)clone).ClockwiseIsLow = this.ClockwiseIsLow;
	}

	/// <summary>
	/// The direction flag is compared too, so wiring that differs only in polarity is not
	/// equivalent.
	/// </summary>
	public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
	{
		if (!base.IsEquivilent(other))
		{
			return false;
		}

		if (((SerializedStepDirStepperHardwareConfiguration)other).StepPin != this.StepPin)
		{
			return false;
		}

		if (((SerializedStepDirStepperHardwareConfiguration)other).DirPin != this.DirPin)
		{
			return false;
		}

		if (((SerializedStepDirStepperHardwareConfiguration)other).ClockwiseIsLow != this.ClockwiseIsLow)
		{
			return false;
		}

		return true;
	}

	public override SerializedMotorHardwareConfiguration CreateClone()
	{
		return new SerializedStepDirStepperHardwareConfiguration();
	}
}
