/*
 * Records the motor horn's visual offset. The constructor captures the current offset and the
 * caller assigns newOffset. Apply and Revert write a value and raise
 * UIEvent_MotorHornVisualConfigurationChanged without changing live state.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class MotorHornOffsetCommandState : MotorCommandState {
    public float oldOffset;
    public float newOffset;

    public override void Apply() {
        motor.hornOffset = newOffset;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

	public override bool IsEquivilent()
	{
        // Mathf.Approximately treats tiny float differences as equal, so an offset of 10.0 against
        // 10.0000001 counts as no change.
        return Mathf.Approximately(oldOffset, newOffset);
    }

    public override void Revert()
    {
        motor.hornOffset = oldOffset;
        EventsManager.Instance.SendEvent(new UIEvent_MotorHornVisualConfigurationChanged(motor));
    }

    public MotorHornOffsetCommandState(Motor target)
    {
        motor = target;
        this.oldOffset = target.hornOffset ;
    }

	public override string GetName()
	{
        return "Motor horn visual offset";
    }
}
