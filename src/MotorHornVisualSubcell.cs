/*
 * Edits how a motor's horn is drawn: its range and offset through numeric inputs and its direction
 * through a toggle, and every change sends UIEvent_MotorHornVisualConfigurationChanged. The
 * numeric inputs get a factory that builds a command state from the motor and an updater that
 * writes the entered value into that state. The toggle builds and registers its own command state
 * with StudioUndo.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Bottango.Articulation;

public class MotorHornVisualSubcell : BaseMenu
{
	Motor motor;
	public StudioFloatInputField rangeInput;
	public StudioFloatInputField offsetInput;
	public JalveVioToggle clockwiseToggle;

	public void Configure(Part part)
	{
		// The part must be a Motor; any other part leaves motor null and the next line throws.
		motor = part as Motor;

		clockwiseToggle.SetState(motor.hornClockwise, false);


		rangeInput.Configure(() => { return motor.hornRange; },
			(float val) =>
			{
				motor.hornRange = val;
				EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
			},
			() => { return new MotorHornRangeCommandState(motor); },
			(ICommandState cs, float val) =>
			{
				MotorHornRangeCommandState commandState = cs as MotorHornRangeCommandState;
				commandState.newRange = val;
			}, null);

		offsetInput.Configure(() => { return motor.hornOffset; },
			(float val) =>
			{
				motor.hornOffset = val;
				EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
			},
			() => { return new MotorHornOffsetCommandState(motor); },
			(ICommandState cs, float val) =>
			{
				MotorHornOffsetCommandState commandState = cs as MotorHornOffsetCommandState;
				commandState.newOffset = val;
			}, null);
	}

	public void HandleToggle(bool value)
    {
		// Built before hornClockwise changes, so anything it reads from the motor at construction
		// is the old direction.
		MotorHornClockwiseCommandState undoCommandState = new MotorHornClockwiseCommandState(motor);
		undoCommandState.newClockwise = value;

		motor.hornClockwise = value;
		EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));

		StudioUndo.Instance.RegisterCommandState(undoCommandState);
	}
}
