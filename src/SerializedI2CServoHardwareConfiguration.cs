/*
 * Servo configuration addressed on an I2C device: one pin plus the device address, on top of the
 * servo PWM bounds and speed. Copying and equivalence extend the base checks with these two
 * fields.
 */
using System.Collections.Generic;

public class SerializedI2CServoHardwareConfiguration : SerializedServoHardwareConfiguration
{
	public int I2CAddress;
	public int Pin;

	/// <summary>
	/// Overrides the base null, so this is the only configuration here that reports an address.
	/// </summary>
	public override int? GetI2CAddress()
	{
		return I2CAddress;
	}

	public override List<int> GetPins()
	{
		return new List<int>() { Pin };
	}

	public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
	{
		base.DeepCopyOntoClone(clone);
		((SerializedI2CServoHardwareConfiguration)clone).Pin = this.Pin;
		((SerializedI2CServoHardwareConfiguration)clone).I2CAddress = this.I2CAddress;
	}

	/// <summary>
	/// The cast is safe because the base check has already rejected any other runtime type.
	/// </summary>
	public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
	{
		if (!base.IsEquivilent(other))
		{
			return false;
		}

		if (((SerializedI2CServoHardwareConfiguration)other).I2CAddress != this.I2CAddress)
		{
			return false;
		}

		if (((SerializedI2CServoHardwareConfiguration)other).Pin != this.Pin)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns a blank instance; DeepCopyOntoClone must be called to fill it.
	/// </summary>
	public override SerializedMotorHardwareConfiguration CreateClone()
	{
		return new SerializedI2CServoHardwareConfiguration();
	}
}
