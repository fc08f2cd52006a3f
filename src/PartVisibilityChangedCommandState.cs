/*
 * Undoable switch of a part's Visible flag between the two stored values.
 */
using JalveVio.Bottango.Articulation;

public class PartVisibilityChangedCommandState : PartCommandState
{
    public bool oldVisible;
    public bool newVisible;

    public override void Apply()
    {
        target.Visible = newVisible;
    }

    public override bool IsEquivilent()
    {
        // Never reported as a no-op, even when oldVisible and newVisible match.
        return false;
    }

    public override void Revert()
    {
        target.Visible = oldVisible;
    }

    public PartVisibilityChangedCommandState(Part part, bool oldVisible, bool newVisible)
    {
        this.target = part;
        this.oldVisible = oldVisible;
        this.newVisible = newVisible;
    }

    public override string GetName()
    {
        return "Part visibility";
    }
}
