using UnityEngine;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Undo step for a structure's pivot preset and custom pivot point. The one-argument form starts
/// with equal old and new values; the caller then sets endingCustomPivot.
/// </summary>
public class StructurePivotCommandState : StructureCommandState
{
    public Structure structure;
    public Pivot startingPivot;
    public Pivot endingPivot;
    public Vector3 startingCustomPivot;
    public Vector3 endingCustomPivot;

    public StructurePivotCommandState(Part target)
    {
        this.target = target;
        structure = target as Structure;
        startingPivot = structure.GetPivot();
        endingPivot = startingPivot;
        startingCustomPivot = structure.customPivot;
        endingCustomPivot = startingCustomPivot;
    }

    /// <summary>
    /// Made before the preset changes. Switching into Custom starts the custom point at the pivot
    /// vector in place before, given as startingPivotVector.
    /// </summary>
    public StructurePivotCommandState(Structure target, Pivot endingPivot, Vector3 startingPivotVector) : this(target)
    {
        this.endingPivot = endingPivot;
        if (startingPivot != Pivot.Custom && endingPivot == Pivot.Custom)
        {
            endingCustomPivot = startingPivotVector;
        }
    }

    public override void Apply()
    {
        Set(endingPivot, endingCustomPivot);
    }

    public override void Revert()
    {
        Set(startingPivot, startingCustomPivot);
    }

    private void Set(Pivot pivot, Vector3 customPivot)
    {
        structure.SetPivot(pivot);
        structure.SetPivot(customPivot);
    }

    public override bool IsEquivilent()
    {
        return startingPivot == endingPivot && startingCustomPivot == endingCustomPivot;
    }

    public override string GetName()
    {
        return "Pivot";
    }
}
