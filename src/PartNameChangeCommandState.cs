/*
 * Undoable rename of a part. The one-part constructor stores the current name as the old one and
 * leaves newName null until the caller assigns it.
 */
using JalveVio.Bottango.Articulation;

public class PartNameChangeCommandState : PartCommandState
{
    public string oldName;
    public string newName;

    public override void Apply()
    {
        target.Name = newName;
    }

    public override bool IsEquivilent()
    {
        // Compares string contents, so two null names also count as unchanged.
        return oldName == newName;
    }

    public override void Revert()
    {
        target.Name = oldName;
    }

    public PartNameChangeCommandState(Part target, string oldName, string newName)
    {
        this.target = target;
        this.oldName = oldName;
        this.newName = newName;
    }

    public PartNameChangeCommandState(Part target)
    {
        this.target = target;
        oldName = target.Name;
    }

    public override string GetName()
    {
        return "Name";
    }
}
