/*
 * Records the motor horn's visual range. The constructor captures the current range and the caller
 * assigns newRange. Apply and Revert write a value and raise
 * UIEvent_MotorHornVisualConfigurationChanged.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MotorHornRangeCommandState : MotorCommandState {
    public float oldRange;
    public float newRange;

    public override void Apply() {
        motor.hornRange = newRange;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

	public override bool IsEquivilent()
	{
        // Uses an approximate float comparison, so rounding noise from editing does not register
        // as a change.
        return Mathf.Approximately(oldRange, newRange);
    }

    public override void Revert()
    {
        motor.hornRange = oldRange;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

    public MotorHornRangeCommandState(Motor target)
    {
        motor = target;
        oldRange = target.hornRange ;
    }

	public override string GetName()
	{
        return "Motor horn visual range";
    }
}
