/*
 * Adds step limits to the motor settings and uses them as the signal range, counterclockwise steps
 * being the minimum.
 */
using Newtonsoft.Json;

public abstract class SerializedStepperHardwareConfiguration : SerializedMotorHardwareConfiguration
{
	public int MaxCounterSteps;
	public int MaxClockSteps;

	public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
	{
		base.DeepCopyOntoClone(clone);
		((SerializedStepperHardwareConfiguration)clone).MaxCounterSteps = this.MaxCounterSteps;
		((SerializedStepperHardwareConfiguration)clone).MaxClockSteps = this.MaxClockSteps;
	}

	public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
	{
		if (!base.IsEquivilent(other))
		{
			return false;
		}

		if (((SerializedStepperHardwareConfiguration)other).MaxCounterSteps != this.MaxCounterSteps)
		{
			return false;
		}

		if (((SerializedStepperHardwareConfiguration)other).MaxClockSteps != this.MaxClockSteps)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// With the defaults Stepper sets, MaxCounterSteps -100 and MaxClockSteps 100, the signal runs
	/// from -100 to 100.
	/// </summary>
	[JsonIgnore]
	override public int MinSignal => MaxCounterSteps;
	[JsonIgnore]
	override public int MaxSignal => MaxClockSteps;
}
