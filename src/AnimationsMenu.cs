/*
 * Shows the animation clips as a single-select, reorderable tree and keeps that tree and
 * AnimationManager in step in both directions. Selection and reorder actions in the tree are
 * passed to AnimationManager and recorded with StudioUndo. Events for added, removed or selected
 * clips, for undo and redo, and for locking are mirrored back into the tree. Configure must run
 * first: it fills the tree in manager order and selects the current clip before it subscribes to
 * the tree callbacks. Items are found by wrapping a clip in a new AnimationsCellDataItem, not
 * through stored item references.
 */
using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using JalveVio.Bottango.UI;
using System;
using JalveVio.Bottango.Articulation;

public class AnimationsMenu : BaseMenu, ITreeViewViewProvider {

    [SerializeField]
    private TonicTreeView treeView;
    [SerializeField]
    private TonicTreeViewItemView cellTemplate;
    [SerializeField]
    private CanvasGroup lockCanvasGroup;

    [SerializeField]
    private GameObject newButtonStudio;

    [SerializeField]
    private GameObject newButtonBolt;
    [SerializeField]
    private GameObject newExampleButtonBolt;

    public Color studioBGColor;
    public Color boltBGColor;
    public Image bgImage;

    /// <summary>
    /// Set while a control map is being edited. EndIndication then leaves the menu locked, and only
    /// ControlMapEditingEnded unlocks it.
    /// </summary>
    private bool isBinding = false;

    public override void Configure() {
        bgImage.color = ProjectDefaults.Instance.BoltProject ? boltBGColor : studioBGColor;
        // The template stays inactive so that it never shows as a row itself. CreateViewForItem
        // clones it.
        cellTemplate.gameObject.SetActive(false);
        // This menu passes itself as the view provider, so the tree builds every row through
        // CreateViewForItem.
        treeView.Configure(this, null);

        // Rows are added with explicit indices 0..n-1, so the tree order starts out matching
        // AnimationManager.animationClips.
        for (int i = 0; i < AnimationManager.Instance.animationClips.Count; i++) {
            treeView.AddItem(new AnimationsCellDataItem(AnimationManager.Instance.animationClips[i]), null, i);
        }
        treeView.SetBlockMultiSelect(true);

        // Selecting the current clip happens before the handlers below are attached. This initial
        // SetSelection therefore does not reach OnTreeViewSelectionChanged and records no undo
        // state.
        TonicTreeViewItem treeViewItem = treeView.GetItem(new AnimationsCellDataItem(AnimationManager.Instance.selectedAnimationClip));
        treeView.SetSelection(new List<TonicTreeViewItem>() { treeViewItem });

        treeView.onSelectionChanged += OnTreeViewSelectionChanged;
        treeView.onHierarchyChanged += OnTreeViewHierarchyChanged;

        newButtonStudio.SetActive(!ProjectDefaults.Instance.BoltProject);
        newButtonBolt.SetActive(ProjectDefaults.Instance.BoltProject);
        // The example button appears only in Bolt projects that have at least one default clip.
        // HandleExampleClicked checks the same condition again.
        newExampleButtonBolt.SetActive(ProjectDefaults.Instance.BoltProject && ProjectDefaults.Instance.defaults.defaultClips != null && ProjectDefaults.Instance.defaults.defaultClips.Count > 0);

    }

    private void OnTreeViewHierarchyChanged(List<TonicTreeView.TreeViewHierarchyChange> changes) {
        foreach (TonicTreeView.TreeViewHierarchyChange change in changes) {
            BotAnimationClip clip = (((AnimationsCellDataItem)change.item.data)).clip;
            // The old index has to be read before SetAnimationClipIndex moves the clip. The undo
            // state needs both positions; for example, a move from 3 to 0 is stored as newIndex 0
            // and beforeIndex 3.
            int beforeIndex = AnimationManager.Instance.animationClips.IndexOf(clip);

            AnimationManager.Instance.SetAnimationClipIndex(clip, change.newIndex);
            StudioUndo.Instance.RegisterCommandState(new AnimatonClipIndexChangedCommandState(clip, change.newIndex, beforeIndex));
        }
    }

    private void OnTreeViewSelectionChanged(List<TonicTreeViewItem> newSelection, List<TonicTreeViewItem> oldSelection) {
        // Empty selections and multi-selections are ignored. Only a single selected row changes
        // the selected clip and records an undo state with the previously selected clip.
        if(newSelection.Count == 1) {
            BotAnimationClip oldClip = AnimationManager.Instance.selectedAnimationClip;
            AnimationManager.Instance.SelectAnimationClip((((AnimationsCellDataItem)newSelection[0].data)).clip);
            StudioUndo.Instance.RegisterCommandState(new AnimatonClipSelectionChangedCommandState(oldClip, (((AnimationsCellDataItem)newSelection[0].data)).clip));
        }
    }

    public void HandleCreateClicked() {
        EventsManager.Instance.SendEvent(new UIEvent_ShowEditClipModal(true));
    }
    public void HandleExampleClicked() {

        if (ProjectDefaults.Instance.BoltProject && ProjectDefaults.Instance.defaults.defaultClips != null && ProjectDefaults.Instance.defaults.defaultClips.Count > 0) {
            // Only the first default clip is used, and it is duplicated with false. Creation is
            // recorded so that it can be undone.
            BotAnimationClip newClip = (ProjectDefaults.Instance.defaults.defaultClips[0]).Duplicate(false);
            AnimationManager.Instance.AddAnimationClip(newClip);
            StudioUndo.Instance.RegisterCommandState(new AnimatonClipCreatedCommandState(newClip));
        } else {
            Debug.LogWarning("Unable to create default example animation");
        }
    }

    public void HandleExportClicked() {
        // Playback is paused before the export modal opens.
        AnimationManager.Instance.animationPlayer.RequestPause();

        EventsManager.Instance.SendEvent(new UIEvent_ShowExportModal());
    }

    public override void HandleEvent(BaseEvent baseEvent) {
        // When a clip is added, a row is appended and selected. This also covers clips created by
        // the modal, by Duplicate and by the example button.
        if(baseEvent is UIEvent_BotAnimationClipAdded botAnimationClipAdded) {
            treeView.AddItem(new AnimationsCellDataItem(botAnimationClipAdded.clip));
            TonicTreeViewItem newItem = treeView.GetItem(new AnimationsCellDataItem(botAnimationClipAdded.clip));
            treeView.SetSelection(new List<TonicTreeViewItem>() { newItem });
        } else if(baseEvent is UIEvent_BotAnimationClipRemoved botAnimationClipRemoved) {
            TonicTreeViewItem removedItem = treeView.GetItem(new AnimationsCellDataItem(botAnimationClipRemoved.clip));
            treeView.RemoveItems(new List<TonicTreeViewItem>() { removedItem });
        } else if (baseEvent is UIEvent_BotAnimationClipSelected animationClipSelected) {
            TonicTreeViewItem selectedItem = treeView.GetItem(new AnimationsCellDataItem(animationClipSelected.selectedClip));
            treeView.SetSelection(new List<TonicTreeViewItem> { selectedItem});
        } else if(baseEvent is UIEvent_UndoStackChanged undoChanged) {
            // After undo or redo of a reorder, the tree index is resynced from the clip's current
            // position.
            if(undoChanged.commandState is AnimatonClipIndexChangedCommandState &&  undoChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added) {
                int newIndex = AnimationManager.Instance.animationClips.IndexOf((undoChanged.commandState as AnimatonClipIndexChangedCommandState).clip);
                Debug.Log("new index is "+ newIndex);
                TonicTreeViewItem item = treeView.GetItem(new AnimationsCellDataItem((undoChanged.commandState as AnimatonClipIndexChangedCommandState).clip));
                treeView.ChangeItemIndex(item, newIndex);
            }
            else if (undoChanged.commandState is AnimatonClipDeletedCommandState deleted && undoChanged.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert) {
                treeView.ChangeItemIndex(treeView.GetItem(new AnimationsCellDataItem(deleted.clip)), AnimationManager.Instance.animationClips.IndexOf(deleted.clip));
            }
        }
        else if(baseEvent is UIEvent_BeginIndication) {
            lockCanvasGroup.interactable = false;
            treeView.SetLocked(true);
        }
        else if(baseEvent is UIEvent_ControlMapEditingBegan) {
            lockCanvasGroup.interactable = false;
            treeView.SetLocked(true);
            isBinding = true;
        }
        else if(baseEvent is UIEvent_EndIndication) {
            // While binding, unlocking is left to ControlMapEditingEnded.
            if(isBinding) {
                //don't do anything yet, we'll get the pull event soon!
            } else {
                lockCanvasGroup.interactable = true;
                treeView.SetLocked(false);
            }
        }
        else if(baseEvent is UIEvent_ControlMapEditingEnded) {
            isBinding = false;
            lockCanvasGroup.interactable = true;
            treeView.SetLocked(false);
        }
        else if (baseEvent is UIEvent_FileOpened) {
            bgImage.color = ProjectDefaults.Instance.BoltProject ? boltBGColor : studioBGColor;
        }

        // The base class handles each event after the cases above.
        base.HandleEvent(baseEvent);
    }

    public TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item) {
        // Instantiate copies the active state, so the template is enabled only for the clone and
        // then disabled again. Every new row therefore starts active while the template stays
        // hidden.
        cellTemplate.gameObject.SetActive(true);
        GameObject cell = Instantiate(cellTemplate.gameObject);
        cellTemplate.gameObject.SetActive(false);
        return cell.GetComponent<TonicTreeViewItemView>();
    }
}
