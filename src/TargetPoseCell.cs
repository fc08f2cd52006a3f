/*
 * Lists the animatables of one target pose in a tree view and drives the edit session that sets
 * the pose. Configure treats the given Part as a TargetPose, hides the row template and fills the
 * tree from the pose, showing an empty placeholder when the pose has no targets. SetPose starts an
 * edit session: it sets editingInProgress, takes an undo checkpoint, shows a hint with Cancel and
 * Save Pose actions, and broadcasts the begin event. Jog, restore, commit and remove events
 * re-sync the rows against the pose. Tree selection is forwarded as
 * UIEvent_PoseAnimatableSelectionChanged, and Delete or Backspace removes the selected rows'
 * animatables with an undo record.
 */
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using UnityEngine;
using System;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using System.Linq;
using JalveVio.Core;

public class TargetPoseCell : BaseMenu, ITreeViewViewProvider
{
    [SerializeField]
    private GameObject emptyTemplate = null;

    [SerializeField]
    private TonicTreeView treeView = null;

    [SerializeField]
    private TonicTreeViewItemView cellTemplate = null;

    [SerializeField]
    private JalveVioButton viewEditButton = null;

    /// <summary>
    /// This flag is passed to GetCurrentPose, PoseHasTargets and DeleteAnimatable. Rows also read
    /// it at configure time to decide whether their field is editable.
    /// </summary>
    public bool editingInProgress = false;

    public TargetPose targetPose { get; private set; } = null;

    public void Configure(Part part)
    {
        base.Configure();

        targetPose = part as TargetPose;

        // The template stays inactive so it never appears in the list. CreateViewForItem switches
        // it on only briefly while cloning.
        cellTemplate.gameObject.SetActive(false);

        treeView.Configure(this, null);
        treeView.SetCanDrag(false);

        // The initial fill always reads the pose with true, whatever editingInProgress holds.
        if (targetPose.PoseHasTargets(true))
        {
            emptyTemplate.SetActive(false);
            foreach (var key in targetPose.GetCurrentPose(true).Keys)
            {
                treeView.AddItem(new TargetPoseAnimatableTreeViewDataItem(key), null);
            }
        }
        else
        {
            emptyTemplate.SetActive(true);
        }
        treeView.onSelectionChanged += OnTreViewSelectionChanged;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (EventsManager.Instance != null)
        {
            // On teardown, an empty selection is broadcast so listeners drop this pose's selected
            // animatables.
            EventsManager.Instance.SendEvent(new UIEvent_PoseAnimatableSelectionChanged(new List<IAnimatable>()));
        }
    }

    private void OnTreViewSelectionChanged(List<TonicTreeViewItem> newSelection, List<TonicTreeViewItem> oldSelection)
    {
        List<IAnimatable> newSelectedAniatables = new List<IAnimatable>();
        foreach (TonicTreeViewItem item in newSelection)
        {
            newSelectedAniatables.Add((item.data as TargetPoseAnimatableTreeViewDataItem).animatable);
        }
        EventsManager.Instance.SendEvent(new UIEvent_PoseAnimatableSelectionChanged(newSelectedAniatables));
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        // Any pose-eligible jog triggers a re-sync. The other three events re-sync only when they
        // name this cell's pose.
        if (baseEvent is UIEvent_PoseEligableJogBegan eligableJog)
        {
            SyncCells();
        }
        else if (baseEvent is UIEvent_PoseAnimatablesRestored restoredEvent)
        {
            if (restoredEvent.targetPose == targetPose)
            {
                SyncCells();
            }
        }
        else if (baseEvent is UIEvent_TargetPoseChangesCommited commitedEvent)
        {
            if (commitedEvent.targetPose == targetPose)
            {
                SyncCells();
            }
        }
        else if (baseEvent is UIEvent_TargetPoseAnimatablesRemoved removeEvent)
        {
            if (removeEvent.targetPose == targetPose)
            {
                SyncCells();
            }
        }
    }

    private void SyncCells()
    {
        // Rows are reconciled against the pose in two steps: rows for new keys are added first,
        // then rows whose animatable is gone are removed. For example, keys {A,B} with rows {B,C}
        // add A and remove C.
        foreach (var key in targetPose.GetCurrentPose(editingInProgress).Keys)
        {
            var dataItem = new TargetPoseAnimatableTreeViewDataItem(key);
            if (treeView.GetItem(dataItem) == null)
            {
                treeView.AddItem(dataItem, null);
            }
        }

        List<TonicTreeViewItem> toRemove = new List<TonicTreeViewItem>();
        List<TonicTreeViewItem> allItemsList = treeView.GetAllItemsInOrderedList();
        // The keys are copied to a list once, so each row is checked against the same snapshot.
        List<IAnimatable> poseKeys = targetPose.GetCurrentPose(editingInProgress).Keys.ToList();
        foreach (TonicTreeViewItem item in allItemsList)
        {
            if (!poseKeys.Contains((item.data as TargetPoseAnimatableTreeViewDataItem).animatable))
            {
                toRemove.Add(item);
            }
        }
        treeView.RemoveItems(toRemove);
        // The placeholder shows when the pose has no targets, and the current tree selection is
        // then re-broadcast.
        emptyTemplate.SetActive(!targetPose.PoseHasTargets(editingInProgress));

        List<IAnimatable> newSelectedAniatables = new List<IAnimatable>();
        foreach (TonicTreeViewItem item in treeView.selectedItems)
        {
            newSelectedAniatables.Add((item.data as TargetPoseAnimatableTreeViewDataItem).animatable);
        }
        EventsManager.Instance.SendEvent(new UIEvent_PoseAnimatableSelectionChanged(newSelectedAniatables));
    }

    public void DeleteAnimatable(List<IAnimatable> animatables)
    {
        // The animatables are deleted and the removal is announced. Then each animatable's current
        // driver target is recorded for undo.
        targetPose.DeleteAnimatable(animatables, editingInProgress);
        EventsManager.Instance.SendEvent(new UIEvent_TargetPoseAnimatablesRemoved(targetPose, animatables));

        Dictionary<IAnimatable, IAnimatableDriverTarget> restoreTargetData = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
        foreach (var animatable in animatables)
        {
            // Dictionary.Add throws on a duplicate key, so the list must not contain the same
            // animatable twice.
            restoreTargetData.Add(animatable, animatable.GetAnimatableDriver().GetCurrentTarget());
        }
        StudioUndo.Instance.RegisterCommandState(new TargetPoseAnimatableDeletedCommandState(targetPose, restoreTargetData, editingInProgress));
    }

    public void Update()
    {
        // Either key deletes every selected row's animatable in a single call. Nothing happens
        // when no rows are selected.
        if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
        {
            if (treeView.selectedItems.Count > 0)
            {
                List<IAnimatable> animatablesToRemove = new List<IAnimatable>();
                foreach (TonicTreeViewItem item in treeView.selectedItems)
                {
                    animatablesToRemove.Add((item.data as TargetPoseAnimatableTreeViewDataItem).animatable);
                }
                DeleteAnimatable(animatablesToRemove);
            }
        }    
    }
    #region TreeViewProvider

    public TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item)
    {
        // Instantiate copies the active state, so the template is enabled just long enough for the
        // clone to start active.
        cellTemplate.gameObject.SetActive(true);
        var view = GameObject.Instantiate(cellTemplate.gameObject).GetComponent<TonicTreeViewItemView>();
        cellTemplate.gameObject.SetActive(false);

        return view;
    }
    #endregion TreeViewProvider

    public void SetPose()
    {
        // The checkpoint and the command state are created before any edits, so the command holds
        // the pose as it was saved before this session.
        targetPose.StartSettingPose(true);
        editingInProgress = true;
        StudioUndo.Instance.CreateCheckpoint();
        TargetPoseAnimatablePoseDataCommitedCommandState commandState = new TargetPoseAnimatablePoseDataCommitedCommandState(targetPose, targetPose.GetCurrentPose(false));

        // Cancel ends the session without saving. It rebuilds the rows against the saved data,
        // expresses the pose and clears the checkpoint, and it registers no undo command.
        Action onCancel = () =>
        {
            targetPose.EndSettingPose(false);
            EventsManager.Instance.SendEvent(new UIEvent_EndSetTargetPose(targetPose, false));
            viewEditButton.desiredInteractableState = true;
            editingInProgress = false;
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(targetPose);

            List<TonicTreeViewItem> toRemove = new List<TonicTreeViewItem>();
            // Unlike SyncCells, this pass removes stale rows before adding missing ones.
            List<TonicTreeViewItem> allItemsList = treeView.GetAllItemsInOrderedList();
            foreach (TonicTreeViewItem item in allItemsList)
            {
                if (!targetPose.GetCurrentPose(false).ContainsKey((item.data as TargetPoseAnimatableTreeViewDataItem).animatable))
                {
                    toRemove.Add(item);
                }
            }
            treeView.RemoveItems(toRemove);

            foreach (var key in targetPose.GetCurrentPose(false).Keys)
            {
                var dataItem = new TargetPoseAnimatableTreeViewDataItem(key);
                if (treeView.GetItem(dataItem) == null)
                {
                    treeView.AddItem(dataItem, null);
                }
            }
            if (targetPose.PoseHasTargets(false))
            {
                emptyTemplate.SetActive(false);
            }
            else
            {
                emptyTemplate.SetActive(true);
            }

            List<IAnimatable> newSelectedAniatables = new List<IAnimatable>();
            foreach (TonicTreeViewItem item in treeView.selectedItems)
            {
                newSelectedAniatables.Add((item.data as TargetPoseAnimatableTreeViewDataItem).animatable);
            }
            EventsManager.Instance.SendEvent(new UIEvent_PoseAnimatableSelectionChanged(newSelectedAniatables));

            targetPose.ExpressPose();
            StudioUndo.Instance.ClearCheckPoint();
        };

        // Confirm reads the saved pose after EndSettingPose(true) and stores it as the command's
        // new pose. It then clears the checkpoint and registers the command.
        Action onConfirm = () =>
        {
            targetPose.EndSettingPose(true);
            EventsManager.Instance.SendEvent(new UIEvent_EndSetTargetPose(targetPose, true));
            viewEditButton.desiredInteractableState = true;
            editingInProgress = false;
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(targetPose);
            commandState.newPose = targetPose.GetCurrentPose(false);
            StudioUndo.Instance.ClearCheckPoint();

            StudioUndo.Instance.RegisterCommandState(commandState);
        };

        HintData hintData = new HintData("Set Target Pose", "Move animatable parts to your desired pose.", "Cancel", onCancel, "Save Pose", onConfirm);
        EventsManager.Instance.SendEvent(new UIEvent_ShowHint(hintData));
        EventsManager.Instance.SendEvent(new UIEvent_BeginSetTargetPose(targetPose));
        // The edit button stays disabled until Cancel or Save Pose turns it back on.
        viewEditButton.desiredInteractableState = false;
    }
}
