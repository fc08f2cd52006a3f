/*
 * Records a stepper's valid auto-sync direction. The constructor stores the stepper both as the
 * inherited motor and in its own typed field, and captures the current direction. Apply and Revert
 * set one direction and send UIEvent_StepperAutoSyncValidDirectionChanged.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class StepperAutoSyncValidChangedCommandState : MotorCommandState {
    public Stepper.ValidAutoSync oldValidDirection;
    public Stepper.ValidAutoSync newValidDirection;

    Stepper stepper;

    public override void Apply() {
        stepper.validAutoSync = newValidDirection;
        EventsManager.Instance.SendEvent(new UIEvent_StepperAutoSyncValidDirectionChanged(stepper));
    }

	public override bool IsEquivilent()
	{
        // Enum equality: the record is equivalent only when the direction ends where it started.
        return oldValidDirection == newValidDirection;
    }

    public override void Revert()
    {
        stepper.validAutoSync = oldValidDirection;
        EventsManager.Instance.SendEvent(new UIEvent_StepperAutoSyncValidDirectionChanged(stepper));
    }

    public StepperAutoSyncValidChangedCommandState(Stepper target)
    {
        motor = target;
        this.stepper = target;
        oldValidDirection = target.validAutoSync;
    }

	public override string GetName()
	{
        return "Stepper valid auto sync direction";
    }
}
