/*
 * Tree-view data wrapping one target pose. Items are leaves and can be reordered, they belong to
 * the blend-target selection set, and two items count as equal when they wrap the same pose.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;
public class PoseMixerSubcellDataItem : ITreeViewItemData
{
	public TargetPose targetPose;

	public bool CanBeParent()
	{
		return false;
	}

    public bool IsEquivilent(ITreeViewItemData searchedForData)
    {
        // Compares only the wrapped pose reference, so a newly built item matches an existing row
        // for the same pose.
        if (searchedForData is PoseMixerSubcellDataItem && (searchedForData as PoseMixerSubcellDataItem).targetPose == targetPose)
            return true;

        return false;
    }

	public ISelectable GetSelectable()
	{
		return targetPose;
	}

	public Dictionary<ISelectable, SelectionSet> GetSelectables()
	{
		return new Dictionary<ISelectable, SelectionSet>()
		{
			{targetPose, StudioSelectionManager.Instance.BlendTargetSelectionSet}
		};
	}

	public bool CanReorder()
	{
		return true;
	}

	public string GetName()
	{
		// Returns a placeholder label when no pose is wrapped.
		if (targetPose == null)
		{
			return "Empty Target Pose";
		}
		else
		{
			return targetPose.Name;
		}
	}

    public PoseMixerSubcellDataItem(TargetPose targetPose)
    {
		this.targetPose = targetPose;
    }
}
