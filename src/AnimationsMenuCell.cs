/*
 * Shows one clip in the animations tree as its name and a loop toggle, and turns the row's loop
 * and settings actions into clip changes recorded with StudioUndo. Configure binds the cell to the
 * clip wrapped by its tree item. The cell listens to global events from Awake to OnDestroy, so it
 * can refresh its name and loop state after renames, undo and redo, and flag a newly created clip.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimationsMenuCell : TonicTreeViewItemView, IEventResponder {

    [SerializeField]
    private TextMeshProUGUI animationName;
    [SerializeField]
    private JalveVioToggle loopToggle;

    [SerializeField]
    private GameObject settingsPing;
    [SerializeField]
    private TweenedTransitionableObject pingTransition;

    /// <summary>
    /// This is set only in Configure; until then it is null.
    /// </summary>
    public BotAnimationClip clip { get; private set; }

    protected void Awake() {
        EventsManager.Instance.RegisterResponder(this, true);

    }
    protected void OnDestroy() {
        // The null check lets destruction proceed when the events manager no longer exists, such
        // as during teardown.
        if(EventsManager.Instance != null) {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public override void Configure(TonicTreeViewItem item) {
        base.Configure(item);

        clip = ((AnimationsCellDataItem)item.data).clip;
        animationName.text = clip.name;
        // The loop toggle is set without animation here, while the undo refresh below passes true.
        loopToggle.SetState(clip.loop, false);

        settingsPing.SetActive(false);

    }

    public void ToggleLoop(bool loop) {
        clip.loop = loop;

        // Toggling loop also selects this clip. Both changes go into one wrapper so that a single
        // undo restores the loop flag and the previous selection together.
        BotAnimationClip oldClip = AnimationManager.Instance.selectedAnimationClip;
        AnimationManager.Instance.SelectAnimationClip(clip);

        MultipleCommandWrapper wrapper = new MultipleCommandWrapper(new List<ICommandState> { new AnimatonClipSelectionChangedCommandState(oldClip, clip),new AnimatonClipLoopingChangedCommandState(clip, loop)}, "Animation Clip Looping");
        StudioUndo.Instance.RegisterCommandState(wrapper);

        
    }

    public void HandleSettings() {
        // Playback pauses and this clip becomes selected before the modal opens, because the
        // modal's edit mode works on AnimationManager's selected clip.
        AnimationManager.Instance.animationPlayer.RequestPause();
        BotAnimationClip oldClip = AnimationManager.Instance.selectedAnimationClip;
        AnimationManager.Instance.SelectAnimationClip(clip);
        EventsManager.Instance.SendEvent(new UIEvent_ShowEditClipModal(false));

        StudioUndo.Instance.RegisterCommandState(new AnimatonClipSelectionChangedCommandState(oldClip, clip));
    }



    public void HandleEvent(BaseEvent baseEvent) {
        if(baseEvent is UIEvent_AnimationClipNameChanged clipNameChanged) {
            if(clipNameChanged.clip == clip) {
                animationName.text = clip.name;
            }
        }
        if (baseEvent is UIEvent_UndoStackChanged undoChanged) {
            // Display refreshes apply only to undo or redo, not to newly added states. The Added
            // case is skipped because Submit already sends a rename event.
            if (StudioUndo.GetCommandState<AnimationClipNameChangedCommandState>(undoChanged.commandState) != null && undoChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added) {
                if(StudioUndo.GetCommandState<AnimationClipNameChangedCommandState>(undoChanged.commandState).clip == clip) {
                    animationName.text = clip.name;
                }
            }
            if (StudioUndo.GetCommandState<AnimatonClipLoopingChangedCommandState>(undoChanged.commandState) != null && undoChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added) {
                if (StudioUndo.GetCommandState<AnimatonClipLoopingChangedCommandState>(undoChanged.commandState).clip == clip) {
                    loopToggle.SetState(clip.loop, true);
                }
            }
        }else if(baseEvent is UIEvent_HideEditClipModal clipModal) {
            // This handles the event the edit modal sends when a clip was created or duplicated.
            // The settings ping is activated only on the row of that new clip.
            if(clipModal.isCreateNew && clipModal.createdClip == clip) {
                settingsPing.SetActive(true);
                pingTransition.Hide();
            }
        }
    }
}
