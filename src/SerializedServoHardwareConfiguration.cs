/*
 * Adds PWM bounds to the motor settings and uses them as the signal range. Subclasses only add
 * their wiring fields.
 */
using Newtonsoft.Json;

public abstract class SerializedServoHardwareConfiguration : SerializedMotorHardwareConfiguration
{
	public int MinPwm;
	public int MaxPwm;

	public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
	{
		base.DeepCopyOntoClone(clone);
		((SerializedServoHardwareConfiguration)clone).MinPwm = this.MinPwm;
		((SerializedServoHardwareConfiguration)clone).MaxPwm = this.MaxPwm;
	}

	public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
	{
		if (!base.IsEquivilent(other))
		{
			return false;
		}

		if (((SerializedServoHardwareConfiguration)other).MinPwm != this.MinPwm)
		{
			return false;
		}

		if (((SerializedServoHardwareConfiguration)other).MaxPwm != this.MaxPwm)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The signal range is the raw PWM range, for example MinPwm 500 and MaxPwm 2500 give signals
	/// 500 to 2500.
	/// </summary>
	[JsonIgnore]
	override public int MinSignal => MinPwm;
	[JsonIgnore]
	override public int MaxSignal => MaxPwm;
}
