/*
 * Records the motor horn's clockwise flag. The constructor captures the old flag and the caller
 * sets the new one. Apply and Revert write the flag and raise
 * UIEvent_MotorHornVisualConfigurationChanged. Live state is left alone.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MotorHornClockwiseCommandState : MotorCommandState {
    public bool oldClockwise;
    public bool newClockwise;

    public override void Apply() {
        motor.hornClockwise = newClockwise;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

	/// <summary>
	/// Plain boolean equality: flipping the flag twice leaves the record equivalent.
	/// </summary>
	public override bool IsEquivilent()
	{
        return oldClockwise == newClockwise;
    }

    public override void Revert()
    {
        motor.hornClockwise = oldClockwise;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

    public MotorHornClockwiseCommandState(Motor target)
    {
        motor = target;
        this.oldClockwise = target.hornClockwise ;
    }

	public override string GetName()
	{
        return "Motor horn clockwise";
    }
}
