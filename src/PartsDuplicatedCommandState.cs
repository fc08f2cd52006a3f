/*
 * Undo state for duplicating parts, holding the new part holders and the motor joint links made
 * for the copies. Revert deletes the copies through PartDepot. Apply brings them back in three
 * steps, in this order: it attaches effectors to controllers, respawns the holders and registers
 * the links again.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;

public class PartsDuplicatedCommandState : PartCommandState
{
    public List<PartHolder> duplicatedParts;
    public List<MotorJointLink> duplicatedJointLinks;

    public override bool IsEquivilent()
    {
        // An empty duplicate list makes the step a no-op.
        return duplicatedParts.Count == 0;
    }

    public override string GetName()
    {
        if (duplicatedParts.Count <= 1)
            return "Part Duplicated";
        return "Parts Duplicated";
    }

    public override void Apply()
    {
        // Every holder adds its own part plus all its child parts, so nested effectors are checked
        // too.
        List<Part> allParts = new List<Part>();
        foreach (var partHolder in duplicatedParts)
        {
            allParts.Add(partHolder.part);
            allParts.AddRange(partHolder.GetAllChildParts());
        }
        foreach (var part in allParts)
        {
            // Only effectors that no controller currently claims are added back, each to the
            // controller stored on the part.
            if (part is EffectorPart && SerialCommsManager.Instance.GetControllerForHardwareEffector(part as EffectorPart) == null)
            {
                SerialCommsManager.Instance.GetMetaDataForController((part as EffectorPart).serialController).AddEffector(part as EffectorPart);
            }
        }
        PartSpawner.Instance.Restore(duplicatedParts);
        // The copies' joint links, which the delete of Revert cut, are registered again.
        foreach (var link in duplicatedJointLinks)
        {
            link.RegisterWithJointAndMotor();
        }
    }

    public override void Revert()
    {
        PartDepot.Instance.DeleteParts(duplicatedParts, false);
    }
    public PartsDuplicatedCommandState(List<PartHolder> parts, List<MotorJointLink> jointLinks)
    {
        duplicatedParts = parts;
        duplicatedJointLinks = jointLinks;
    }
}
