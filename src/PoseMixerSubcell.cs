/*
 * One row of the pose mixer list, bound to a single target pose. Configure reads the pose from the
 * item's data, takes the mixer from the parent cell, shows the pose name and registers this row as
 * the pose's view in the blend-target selection set. OnDestroy removes that registration.
 * HandleDelete removes the pose from the mixer with an undo entry and broadcasts the removal that
 * makes the parent cell drop this row.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;
using JalveVio.Core.Events;

public class PoseMixerSubcell : TonicTreeViewItemView, ISelectableView
{
	[SerializeField] private TextMeshProUGUI nameLabel;
	[SerializeField] private PoseMixerCell poseMixerCell;
	private TargetPose targetPose;

	private PoseMixer poseMixer;

	/// <summary>
	/// Skipped when the selection manager is already gone at destroy time.
	/// </summary>
	protected void OnDestroy()
	{
		if (StudioSelectionManager.Instance != null)
		{
			StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectableView(targetPose, this);
		}
	}

	public override void Configure(TonicTreeViewItem item)
    {
		base.Configure(item);
		targetPose = (item.data as PoseMixerSubcellDataItem).targetPose;
		poseMixer = poseMixerCell.poseMixer;

		nameLabel.text = targetPose.Name;
		StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(targetPose, this);
	}

	public void HandleDelete()
    {
		List<TargetPose> posesToDelete = new List<TargetPose>() { targetPose };
		// The index is read before deletion so the undo entry can put the pose back at the same
		// position.
		int index = poseMixer.targetPoses.IndexOf(targetPose);
		PoseMixerPosesChangedCommandState commandState = new PoseMixerPosesChangedCommandState(poseMixer);
        commandState.removedPoses = new Dictionary<TargetPose, int>() { { targetPose, index } };

		poseMixer.DeletePoses(posesToDelete, true, commandState);
        List<ISelectable> targets = new List<ISelectable>() { targetPose };
        // Deregisters the pose from the blend-target selection set before the removal event is
        // sent.
        StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(targets);
		EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseRemoved(poseMixer, targetPose));
		// After the pose is removed, the mixer's pose is rebuilt from its driver's current target.
		poseMixer.InitializePose((poseMixer.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget), true, false);
		StudioUndo.Instance.RegisterCommandState(commandState);
	}

	public void SetViewSelected()
	{
		//method performs no action, Poses have no selected view
	}
	public void SetViewUnselected()
	{
		//method performs no action, Poses have no selected view		
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public ISelectable GetSelectable()
	{
		return targetPose;
	}
}
