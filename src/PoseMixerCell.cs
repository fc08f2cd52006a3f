/*
 * Lists a pose mixer's target poses in a reorderable tree view and keeps the list and the mixer in
 * step. Configure ties the tree view to the blend-target selection set, subscribes to reorder
 * callbacks, and adds one row per pose or shows the empty placeholder. AddTargetPose starts a
 * scene pick limited to poses that no blend or mixer uses. OnIndication adds the picked pose with
 * an undo entry and broadcasts an added event, and HandleEvent turns that event into a row. Drag
 * reorders go the other way: tree changes update the mixer's indices under one grouped undo entry,
 * and HandleEvent replays index changes after non-Revert undo stack changes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using JalveVio.Bottango;
using JalveVio.Core.Events;

public class PoseMixerCell : BaseMenu, ITreeViewViewProvider
{
	[SerializeField] private GameObject emptyTemplate;
	[SerializeField] private TonicTreeView treeView;
	[SerializeField] private TonicTreeViewItemView cellTemplate;
	[SerializeField] private JalveVioButton addPoseButton;

	public PoseMixer poseMixer { get; private set; }

	public void Configure(PoseMixer poseMixer)
    {
		base.Configure();
		this.poseMixer = poseMixer;

		// The template stays inactive so it never appears as a row itself.
		cellTemplate.gameObject.SetActive(false);

		treeView.Configure(this, StudioSelectionManager.Instance.BlendTargetSelectionSet);
		treeView.SetCanDrag(true);
		treeView.SetBlockMultiSelect(true);
		treeView.onHierarchyChanged += OnTreeViewHierarchyChanged;

		if (poseMixer.targetPoses.Count > 0)
        {
			emptyTemplate.gameObject.SetActive(false);
			foreach (var pose in poseMixer.targetPoses)
            {
				treeView.AddItem(new PoseMixerSubcellDataItem(pose));
			}
        }
		else
		{
			emptyTemplate.gameObject.SetActive(true);
		}
	}

    public TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item)
    {
		// Instantiate copies the template's active state, so the template is switched on briefly
		// to make the clone start active, then hidden again.
		cellTemplate.gameObject.SetActive(true);
        GameObject spawnedObj = Instantiate(cellTemplate.gameObject);
		cellTemplate.gameObject.SetActive(false);
		return spawnedObj.GetComponent<TonicTreeViewItemView>();
    }

	public void AddTargetPose()
    {
		StudioSelectionManager.Instance.BlendTargetSelectionSet.ClearSelection();

		List<TargetPose> allAvailablePoses = PartDepot.Instance.GetParts<TargetPose>();
		List<PoseBlend> allBlends = PartDepot.Instance.GetParts<PoseBlend>();
		List<PoseMixer> allMixers = PartDepot.Instance.GetParts<PoseMixer>();

		// Removes every pose already used as a weight point in any blend or held by any mixer,
		// this one included, so one pose cannot be added twice.
		foreach (var blend in allBlends)
		{
			foreach (var point in blend.weightPoints)
			{
				if(allAvailablePoses.Contains(point.targetPose))
				{
					allAvailablePoses.Remove(point.targetPose);
				}
			}
		}

		foreach (var mixer in allMixers)
		{
			foreach (var pose in mixer.targetPoses)
			{
				if (allAvailablePoses.Contains(pose))
				{
					allAvailablePoses.Remove(pose);
				}
			}
		}

		List<ISelectable> selectables = new List<ISelectable>();
		foreach (var structure in allAvailablePoses)
		{
			selectables.Add(structure);
		}

		// The button stays disabled until the pick completes or is cancelled; OnIndication and
		// OnCancel both enable it again.
		addPoseButton.desiredInteractableState = false;
		StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(selectables, OnIndication, false);

		Action OnCancel = () =>
		{
			StudioSelectionManager.Instance.PartSelectionSet.CancelIndication(true);
			addPoseButton.desiredInteractableState = true;
		};

		EventsManager.Instance.SendEvent(new UIEvent_ShowHint(new HintData("Select a Target Pose","Select a target pose to add to this mixer.","Cancel", OnCancel)));
	}

	private void OnIndication(ISelectable selected)
	{
		// A selection that is not a TargetPose, null included, adds nothing but still ends the
		// hint and re-enables the button.
		if (selected is TargetPose)
        {
			// The command state is created first and handed to AddTargetPose. addedPoses is filled
			// afterwards with the index the pose actually landed at.
			PoseMixerPosesChangedCommandState commandState = new PoseMixerPosesChangedCommandState(poseMixer);
			
			poseMixer.AddTargetPose(selected as TargetPose, commandState);

			commandState.addedPoses = new Dictionary<TargetPose, int>() {
				{ selected as TargetPose, poseMixer.targetPoses.IndexOf(selected as TargetPose) }
			};

			EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseAdded(poseMixer, selected as TargetPose, poseMixer.targetPoses.IndexOf(selected as TargetPose)));
			StudioUndo.Instance.RegisterCommandState(commandState);
		}
		EventsManager.Instance.SendEvent(new UIEvent_EndHint());
		addPoseButton.desiredInteractableState = true;
	}

	public override void HandleEvent(BaseEvent baseEvent)
    {
        // OnIndication does not add a row directly; the row comes from this event, so additions
        // made elsewhere for this mixer also appear.
        if(baseEvent is UIEvent_PoseMixerTargetPoseAdded addEvent)
        {
			if (addEvent.poseMixer == poseMixer)
			{
				treeView.AddItem(new PoseMixerSubcellDataItem(addEvent.targetPose), null, addEvent.index);
				if (poseMixer.targetPoses.Count > 0)
				{
					emptyTemplate.gameObject.SetActive(false);
				}
			}
		}
        else if (baseEvent is UIEvent_PoseMixerTargetPoseRemoved removeEvent)
        {
			if (removeEvent.poseMixer == poseMixer)
			{
				// A fresh data item stands for the row to remove. PoseMixerSubcellDataItem counts
				// two items as equivalent when they wrap the same pose.
				List<ITreeViewItemData> itemDatas = new List<ITreeViewItemData>() {
					new PoseMixerSubcellDataItem(removeEvent.targetPose)
				};

				treeView.RemoveItems(itemDatas);
				if (poseMixer.targetPoses.Count == 0)
	            {
					emptyTemplate.gameObject.SetActive(true);
				}
			}
		}
		else if (baseEvent is UIEvent_UndoStackChanged undoEvent)
		{
			if (undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Revert && StudioUndo.CommandStateIsOrContainsType<PoseMixerPoseIndexChangedCommandState>(undoEvent.commandState))
			{
				var commands = (undoEvent.commandState as MultipleCommandWrapper).GetCommands<PoseMixerPoseIndexChangedCommandState>();
				foreach (var command in commands)
				{
					if (poseMixer != command.poseMixer)
						continue;

					TargetPose pose = command.targetPose;
					// Apply uses the new index and any other non-Revert change uses the old one.
					// For example, a pose dragged from 0 to 2 goes back to 2 on Apply and to 0
					// otherwise.
					int index = undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply ? command.newIndex : command.oldIndex;

					treeView.ChangeItemIndex(treeView.GetItem(new PoseMixerSubcellDataItem(pose)), index, false);
				}
			}
		}
		// The base handler runs after this class's own handling here.
		base.HandleEvent(baseEvent);
	}

	/// <summary>
	/// Each reported move updates the mixer and broadcasts an index change. All moves are grouped
	/// into one undo entry, so a drag that shifts several rows is undone in one step.
	/// </summary>
	private void OnTreeViewHierarchyChanged(List<TonicTreeView.TreeViewHierarchyChange> changes)
    {
		List<ICommandState> commands = new List<ICommandState>();
		foreach (var change in changes)
		{
			TargetPose pose = ((PoseMixerSubcellDataItem)change.item.data).targetPose;
			poseMixer.ChangeTargetPoseIndex(pose, change.newIndex);
			EventsManager.Instance.SendEvent(new UIEvent_PoseMixerTargetPoseIndexChanged(poseMixer, pose));
			commands.Add(new PoseMixerPoseIndexChangedCommandState(poseMixer, pose, change.oldIndex, change.newIndex));
		}
		StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(commands, "Pose Mixer Target Pose Index Changed"));
	}
}
