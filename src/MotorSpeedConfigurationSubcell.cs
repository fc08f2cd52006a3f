/*
 * Configures a motor's maximum speed and jog speed inputs. Max speed edits are held in a local and
 * applied only when the field loses focus. Each such edit is wrapped in a
 * MotorSignalsChangedCommandState that is created on focus start and captured after the new value
 * is set. Jog speed is written straight to the motor as a percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core;
using JalveVio.Bottango;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Bottango.Articulation;

public class MotorSpeedConfigurationSubcell : BaseMenu
{
	public StudioIntInputField maxSpeedInput;
	public StudioIntInputField jogSpeedInput;
	Motor motor;
	
	MotorSignalsChangedCommandState signalsCommandState;

	public void Configure(Part part)
	{
		motor = part as Motor;

		int cachedSpeed = motor.MaxSpeed;

		maxSpeedInput.overrideString = "{0} " + motor.GetSignalDescription() + "/sec";
		maxSpeedInput.Configure(
			() => { return motor.MaxSpeed; },
			(int i) => 
			{
				cachedSpeed = i;
			}, () => { return null; }, (ICommandState cms, int i) => { }, null);

		maxSpeedInput.OnFocusStart += () =>
		 {
			 signalsCommandState = new MotorSignalsChangedCommandState(motor);
		 };

		maxSpeedInput.OnFocusEnd += () =>
		 {
			 // A cancelled edit resets the held value and leaves both the motor and the undo
			 // history untouched.
			 if (maxSpeedInput.inputField.wasCanceled == true)
			 {
				 cachedSpeed = motor.MaxSpeed;
				 return;
			 }

			 if (motor.MaxSpeed != cachedSpeed)
			 {
				 motor.MaxSpeed = cachedSpeed;
				 signalsCommandState.Capture();

				 StudioUndo.Instance.RegisterCommandState(signalsCommandState);
			 }
		 };

		// Shown as a whole percent: a multiplier of 0.75 shows 75, and entering 120 stores 1.2.
		jogSpeedInput.Configure(
			() => { return Mathf.RoundToInt(motor.JogSpeedMultiplier * 100f); },
			(int i) => { motor.JogSpeedMultiplier = i / 100f; }, () => { return null; }, (ICommandState cs, int i) => { }, null);
	}
}
