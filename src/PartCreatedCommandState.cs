using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using JalveVio.Bottango;

/// <summary>
/// Holds a PartHolder snapshot so a deleted part can be rebuilt on redo.
/// </summary>
public class PartCreatedCommandState : PartCommandState
{
    private PartHolder partHolder;

    public override bool IsEquivilent()
    {
        return false;
    }

    /// <summary>
    /// Effector parts with no controller are first attached to the controller a new part of their
    /// kind takes, so restored hardware always has one that can drive it.
    /// </summary>
    public override void Apply()
    {
        List<Part> allParts = new List<Part>() { partHolder.part };
        allParts.AddRange(partHolder.GetAllChildParts());

        foreach (Part part in allParts)
        {
            if(part is EffectorPart && SerialCommsManager.Instance.GetControllerForHardwareEffector(part as EffectorPart) == null) {
                SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultControllerForHardwareEffector(part as EffectorPart, true)).AddEffector(part as EffectorPart);
            }
        }

        PartSpawner.Instance.Restore(new List<PartHolder>() { partHolder });
    }

    /// <summary>
    /// Revert deletes only target; its children go with it.
    /// </summary>
    public override void Revert()
    {
        PartDepot.Instance.DeleteParts(new List<Part>() { target }, false);
    }

	public override string GetName()
	{
        return "Part Created";
    }

    public PartCreatedCommandState(Part target)
    {
        this.target = target;
        partHolder = new PartHolder(target);
    }

    /// <summary>
    /// Call after the part changes so redo rebuilds its current state, not the one at creation.
    /// </summary>
    public void RebuildPartholder()
    {
        partHolder = new PartHolder(this.target);
    }
}
