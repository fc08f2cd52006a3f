/*
 * Undoable move of one part to a new parent and sibling position, holding both the old and the new
 * placement. Parenting and index are split into separate methods so a wrapper can run every parent
 * move before any index change. Apply and Revert here run the two steps in that order for this
 * single part.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class PartHierarchyChangedCommandState : PartCommandState
{
    public Part newParent;
    public int newIndex;

    public Part oldParent;
    public int oldIndex;

    public void ApplyParenting()
    {
        // Reparenting is skipped when the part already sits under the wanted parent, so only the
        // sibling index is set.
        if (target.GetParent() != newParent)
            PartDepot.Instance.ReparentPart(target, newParent);
    }

    public void ApplyIndex()
    {
        PartDepot.Instance.SetPartSiblingIndex(target, newIndex);
    }

    public override bool IsEquivilent()
    {
        // Both parent and index must match to count as a no-op; moving from index 2 to 0 under the
        // same parent is not one.
        if (newParent == oldParent && newIndex == oldIndex)
            return true;
        return false;
    }

    public void RevertParenting()
    {
        if (target.GetParent() != oldParent)
            PartDepot.Instance.ReparentPart(target, oldParent);
    }

    public void RevertIndex()
    {
        PartDepot.Instance.SetPartSiblingIndex(target, oldIndex);
    }

    public PartHierarchyChangedCommandState(Part target, Part newParent, int newIndex, Part oldParent, int oldIndex)
    {
        this.target = target;

        this.newParent = newParent;
        this.newIndex = newIndex;

        this.oldParent = oldParent;
        this.oldIndex = oldIndex;
    }

    public override string GetName()
    {
        return "Hierarchy";
    }

    public override void Apply()
    {
        ApplyParenting();
        ApplyIndex();
    }

    public override void Revert()
    {
        RevertParenting();
        RevertIndex();
    }
}
