/*
 * Moves an effector part from one serial controller to another in an undoable way. The constructor
 * records the part's current controller as the old driver and the given controller as the new
 * driver. Apply and Revert register the part with one or the other.
 */
using CalveVan;
using UnityEngine;

public class EffectorPartDriverChangedCommandState : MotorCommandState
{
    public SerialController oldDriver;
    public SerialController newDriver;

    EffectorPart effectorPart;

    public override void Apply() {
        effectorPart.RegisterWithSerialController(newDriver);
        // After the part is registered again, a live part has its serial effector created again.
        if (effectorPart.live) {
            effectorPart.CreateSerialEffector();
        }
    }

	public override bool IsEquivilent()
	{
        // Controllers are compared by reference, so two distinct controller objects count as a
        // change.
        return (this.oldDriver == this.newDriver);
    }

    public override void Revert()
    {
        effectorPart.RegisterWithSerialController(oldDriver);
        if(effectorPart.live)
        {
            effectorPart.CreateSerialEffector();
        }
    }

    public EffectorPartDriverChangedCommandState(EffectorPart effectorPart, SerialController controller)
    {
        this.effectorPart = effectorPart;
        this.oldDriver = effectorPart.serialController;
        this.newDriver = controller;
    }

	public override string GetName()
	{
        return "Effector Controller";
    }
}
