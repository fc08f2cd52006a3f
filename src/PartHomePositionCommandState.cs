/*
 * Records a part's home local position. The constructor reads the current home position as the
 * start. The one-argument form also uses that position as the end, so the record is equivalent
 * until endingPosition is assigned. Apply and Revert call SetHomeLocalPosition with true.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class PartHomePositionCommandState : PartCommandState
{
    public Vector3 startingPosition;
    public Vector3 endingPosition;

    public PartHomePositionCommandState(Part target, Vector3 endingPosition)
    {
        this.target = target;
        this.endingPosition = endingPosition;

        startingPosition = target.HomeLocalPosition;
    }

    public PartHomePositionCommandState(Part target) : this(target, target.HomeLocalPosition)
    {
        
    }

    public override void Apply()
    {
        target.SetHomeLocalPosition(endingPosition, true);
    }

	public override void Revert()
    {
        target.SetHomeLocalPosition(startingPosition, true);
    }

	public override bool IsEquivilent()
	{
        // Unity's Vector3 equality operator is approximate, so differences smaller than about 1e-5
        // count as no change.
        return startingPosition == endingPosition;
    }

	public override string GetName()
	{
        return "Home Position";
    }
}
