/*
 * Records a part's home local rotation. The constructor reads the current rotation as the start.
 * The one-argument form uses it as the end too, so the record stays equivalent until
 * endingRotation is set. Apply and Revert call SetHomeLocalRotation with true.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class PartHomeRotationCommandState : PartCommandState
{
    public Quaternion startingRotation;
    public Quaternion endingRotation;

    public PartHomeRotationCommandState(Part target, Quaternion endingRotation)
    {
        this.target = target;
        this.endingRotation = endingRotation;

        startingRotation = target.HomeLocalRotation;
    }

    public PartHomeRotationCommandState(Part target) : this(target, target.HomeLocalRotation)
    {
        
    }

    public override void Apply()
    {
        target.SetHomeLocalRotation(endingRotation, true);
    }

    public override void Revert()
    {
        target.SetHomeLocalRotation(startingRotation, true);
    }

    public override bool IsEquivilent()
    {
        // Unity's Quaternion equality operator compares through the dot product with a small
        // tolerance, so nearly identical rotations count as equal.
        return startingRotation == endingRotation;
    }

    public override string GetName()
    {
        return "Home Rotation";
    }
}
