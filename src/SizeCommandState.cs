/*
 * Undoable resize of a part, with the starting size read from the part when the command is built.
 */
using UnityEngine;
using JalveVio.Bottango.Articulation;

public class SizeCommandState : StructureCommandState
{
    public Vector3 startingSize;
    public Vector3 endingSize;

    public SizeCommandState(Part target, Vector3 endingSize)
    {
        this.target = target;
        this.endingSize = endingSize;
        startingSize = target.Size;
    }

    /// <summary>
    /// Passing the current size as the ending size keeps the command a no-op until endingSize is
    /// changed.
    /// </summary>
    public SizeCommandState(Part target) : this(target, target.Size) { }

    public override void Apply()
    {
        target.Size = endingSize;
    }

    public override void Revert()
    {
        target.Size = startingSize;
    }

    public override bool IsEquivilent()
    {
        // Unity's Vector3 == is approximate, so near-identical sizes count as equal.
        return startingSize == endingSize;
    }

    public override string GetName()
    {
        return "Size";
    }
}
