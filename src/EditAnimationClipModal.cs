/*
 * A modal that either creates a clip or edits the selected clip's name and duration. Configure
 * copies the clip's values into temporary fields, and the input fields read and write those
 * fields. The minute, second and frame inputs normalise and commit their total to
 * desiredFrameCount when focus ends. Submit, Duplicate, Delete and Close apply or drop the change,
 * record undo state and send UIEvent_HideEditClipModal, which the spawner and the tree cells react
 * to.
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

public class EditAnimationClipModal : BaseMenu {

    [SerializeField]
    private StudioStringInputField nameField;
    [SerializeField]
    private StudioIntInputField inputM;
    [SerializeField]
    private StudioIntInputField inputS;
    [SerializeField]
    private StudioIntInputField inputF;

    [SerializeField]
    private GameObject trimWarning;
    [SerializeField]
    private GameObject internalAddToDefaultButton;
    [SerializeField]
    private GameObject internalClearDefaultButton;
    [SerializeField]
    private TextMeshProUGUI headerText;
    [SerializeField]
    private GameObject deleteButton;
    [SerializeField]
    private GameObject createButton;
    [SerializeField]
    private GameObject okButton;
    [SerializeField]
    private GameObject duplicateButton;
    [SerializeField]
    private GameObject cancelButton;
    [SerializeField]
    private AnimationClip createNewOutro;

    private string tempName = null;
    /// <summary>
    /// This is the committed duration in frames. It changes only on an input's focus end; the temp
    /// fields hold the values currently typed.
    /// </summary>
    private int desiredFrameCount = 0;
    private int tempMinCount = 0;
    private int tempSecCount = 0;
    private int tempFrameCount = 0;

    private BotAnimationClip editingClip = null;
    private bool isCreateNew = false;

    /// <summary>
    /// In create mode, editingClip is a scratch clip that supplies only the FPS, starting duration
    /// and name. Submit builds the real clip from the temp values.
    /// </summary>
    public void Configure(bool isCreateNew) {
        if(isCreateNew) {
            editingClip = new BotAnimationClip(30, 600, "New Animation");
            deleteButton.SetActive(false);
            duplicateButton.SetActive(false);
            cancelButton.SetActive(true);
            createButton.SetActive(true);
            okButton.SetActive(false);
            this.isCreateNew = isCreateNew;
            headerText.text = "Create Animation Clip";
        } else {
            editingClip = AnimationManager.Instance.selectedAnimationClip;
            deleteButton.SetActive(true);
            duplicateButton.SetActive(true);
            createButton.SetActive(false);
            cancelButton.SetActive(false);
            okButton.SetActive(true);
            headerText.text = "Edit Animation Clip";
        }

        tempName = editingClip.name;

        // The duration is split into its components; for example, 1865 frames at 30 FPS gives 1
        // minute, 2 seconds and 5 frames.
        desiredFrameCount = editingClip.durationInFrames;
        tempMinCount = TimecodeTextHelper.GetMinutesOnlyFromTotalFrames(desiredFrameCount, editingClip.FPS);
        tempSecCount = TimecodeTextHelper.GetSecondsOnlyFromTotalFrames(desiredFrameCount, editingClip.FPS);
        tempFrameCount = TimecodeTextHelper.GetFramesOnlyFromTotalFrames(desiredFrameCount, editingClip.FPS);

        trimWarning.SetActive(false);

        // The name field only updates tempName. Its command callbacks do nothing, so typing
        // records no undo state.
        nameField.Configure(() => {
            return tempName;
        }, (string s) => {
            tempName = s;
        }, () => {
            return null;
        }, (ICommandState command, string s) => {

        });

        inputM.Configure(() => {
            return TimecodeTextHelper.GetMinutesOnlyFromTotalFrames(desiredFrameCount, editingClip.FPS);
        }, (int i) => {
            // Negative entries are clamped to 0. Each change re-checks the trim warning right
            // away, before the value is committed.
            if (i < 0) i = 0;
            tempMinCount = i;
            UpdateTrimStatus();
        }, () => {
            return null;
        }, (ICommandState cs, int i) => {

        });

        // Minutes need no carry, so ending focus only commits the total.
        inputM.OnFocusEnd += () => {
            desiredFrameCount = CalcTotalFrames();
        };

        inputS.Configure(() => {
            return TimecodeTextHelper.GetSecondsOnlyFromTotalFrames(desiredFrameCount, editingClip.FPS);
        }, (int i) => {
            if (i < 0) i = 0;
            tempSecCount = i;
            UpdateTrimStatus();
        }, () => {
            return null;
        }, (ICommandState cs, int i) => {

        });


        inputS.OnFocusEnd += () => {
            // Excess seconds carry into minutes; for example, 0 minutes and 125 seconds become 2
            // minutes and 5 seconds.
            int minsFromSecs = Mathf.FloorToInt(tempSecCount / 60f);
            int seconds = tempSecCount % 60;

            tempMinCount += minsFromSecs;
            tempSecCount = seconds;

            desiredFrameCount = CalcTotalFrames();
        };

        inputF.Configure(() => {
            // Unlike the minute and second getters, this one returns the typed value instead of
            // recomputing it from desiredFrameCount.
            return tempFrameCount;
        }, (int i) => {
            if (i < 0) i = 0;
            tempFrameCount = i;
            UpdateTrimStatus();
        }, () => {
            return null;
        }, (ICommandState cs, int i) => {

        });

        inputF.OnFocusEnd += () => {
            // Frames carry into seconds and then seconds into minutes. At 30 FPS, 0:59 plus 75
            // frames becomes 1:01 plus 15 frames, which is 1845 frames.
            int secondsFromFrames = Mathf.FloorToInt(tempFrameCount / (float)editingClip.FPS);
            int frames = tempFrameCount % editingClip.FPS;

            tempSecCount += secondsFromFrames;
            tempFrameCount = frames;

            int minsFromSecs = Mathf.FloorToInt(tempSecCount / 60f);
            int secs = tempSecCount % 60;

            tempMinCount += minsFromSecs;
            tempSecCount = secs;

            desiredFrameCount = CalcTotalFrames();
        };

        internalAddToDefaultButton.SetActive(false);
        internalClearDefaultButton.SetActive(false);
    }

    int CalcTotalFrames() {
        int totalFrames = tempFrameCount;
        totalFrames += tempSecCount * editingClip.FPS;
        totalFrames += tempMinCount * 60 * editingClip.FPS;
        // The total is clamped so that a clip is never shorter than 2 frames; for example,
        // all-zero inputs give 2.
        if (totalFrames <= 1) totalFrames = 2;
        return totalFrames;
    }

    void UpdateTrimStatus() {
        trimWarning.gameObject.SetActive(false);
        int totalFrames = CalcTotalFrames();
        // The warning shows if any keyframe lies past the typed length. The search stops at the
        // first keyframe found.
        foreach(BotAnimationTrack track in editingClip.animationTracks) {
            foreach (BotKeyframe keyframe in track.GetAllKeyframes()) {
                if (keyframe.Frame > totalFrames) {
                    trimWarning.gameObject.SetActive(true);
                    return;
                }
            }
        }
    }

    public void Submit() {
        if (isCreateNew) {
            // A new clip is built with the scratch clip's FPS and the committed duration and name.
            // Creation is recorded so that it can be undone.
            editingClip = new BotAnimationClip(editingClip.FPS, desiredFrameCount, tempName);
            AnimationManager.Instance.AddAnimationClip(editingClip);

            StudioUndo.Instance.RegisterCommandState(new AnimatonClipCreatedCommandState(editingClip));
        } else {

            AnimationClipNameChangedCommandState nameState = null;
            if(tempName != editingClip.name) {
                string oldName = editingClip.name;
                editingClip.name = tempName;
                EventsManager.Instance.SendEvent(new UIEvent_AnimationClipNameChanged(editingClip));
                nameState = new AnimationClipNameChangedCommandState(oldName , tempName, editingClip);
            }

            KeyframesRemovedCommandState keyframesRemovedCommandState = null;
            AnimationClipDurationChangedCommandState durationChangedState = null;

            if (editingClip.durationInFrames != desiredFrameCount) {
                int oldDuration = editingClip.durationInFrames;
                // This must be read before ChangeDuration, which changes durationInFrames.
                bool playRangeMatchesDuration = AnimationManager.Instance.animationPlayer.WorkAreaEnd == editingClip.durationInFrames;
                
                // ChangeDuration returns the keyframes it dropped. They are stored with their
                // tracks so that undo can put them back.
                List<BotKeyframe> removedKeyframes = editingClip.ChangeDuration(desiredFrameCount);

                keyframesRemovedCommandState = new KeyframesRemovedCommandState(editingClip.GetTracksForKeyframes(removedKeyframes), new List<KeyframeInsertionNeighbor>(), false); 
                durationChangedState = new AnimationClipDurationChangedCommandState(oldDuration, desiredFrameCount, playRangeMatchesDuration);

                EventsManager.Instance.SendEvent(new UIEvent_AnimationDurationChanged(desiredFrameCount));

                // The play range follows the clip only if it ended exactly at the old duration.
                // The record range follows too, but only when a control scheme is active and it
                // matched the work range.
                if (playRangeMatchesDuration) {
                    bool ControlMapRecordMatchesWork = false;
                    if (ControlSchemeManager.Instance.activeControlScheme != null && AnimationManager.Instance.animationPlayer.RecordAreaEnd == AnimationManager.Instance.animationPlayer.WorkAreaEnd) {
                        ControlMapRecordMatchesWork = true;
                    }

                    AnimationManager.Instance.animationPlayer.WorkAreaEnd = desiredFrameCount;

                    if (ControlMapRecordMatchesWork) {
                        AnimationManager.Instance.animationPlayer.RecordAreaEnd = desiredFrameCount;
                    }
                    EventsManager.Instance.SendEvent(new UIEvent_AnimtionViewPlayRangeChanged());
                }

                // When the clip shrinks past the playhead, the playhead is moved to the new last
                // frame.
                if (desiredFrameCount < oldDuration && AnimationManager.Instance.SelectedFrame > desiredFrameCount) {
                    EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(desiredFrameCount, true));
                }
            }
            // Only the states that actually changed are registered. If neither the name nor the
            // duration changed, nothing is recorded.
            if(nameState != null && durationChangedState==null) {
                StudioUndo.Instance.RegisterCommandState(nameState);
            } else if(nameState ==null && durationChangedState != null) {
                MultipleCommandWrapper wrapper = new MultipleCommandWrapper(new List<ICommandState>() { keyframesRemovedCommandState,durationChangedState }, "Clip Durration");
                // The revert runs back to front, so the old duration is restored before the
                // removed keyframes are reinserted, and the name is reverted last.
                wrapper.revertIsBackToFront = true;
                StudioUndo.Instance.RegisterCommandState(wrapper);
            } else if(nameState != null && durationChangedState != null) {
                MultipleCommandWrapper wrapper = new MultipleCommandWrapper(new List<ICommandState>() { nameState, keyframesRemovedCommandState, durationChangedState }, "Clip Name and Duration");
                wrapper.revertIsBackToFront = true;
                StudioUndo.Instance.RegisterCommandState(wrapper);
            }

        }

        // Creation uses a separate outro animation. The hide event carries isCreateNew and the
        // clip so that the new row can show its settings ping.
        if (isCreateNew) {
            (transition as AnimatedTransitionableObject).SetOutroClip(createNewOutro);
        }
        EventsManager.Instance.SendEvent(new UIEvent_HideEditClipModal(isCreateNew, editingClip));

    }

    public void Duplicate() {
        // The copy is added, recorded as a creation, and closed as a create, so its row gets the
        // same ping as a new clip.
        BotAnimationClip duplicatedClip = editingClip.Duplicate(true);

        AnimationManager.Instance.AddAnimationClip(duplicatedClip);
        StudioUndo.Instance.RegisterCommandState(new AnimatonClipCreatedCommandState(duplicatedClip));
        (transition as AnimatedTransitionableObject).SetOutroClip(createNewOutro);
        EventsManager.Instance.SendEvent(new UIEvent_HideEditClipModal(true, duplicatedClip));
    }

    public void Delete() {
        BotAnimationClip deletedClip = editingClip;
        // The index is read before deletion. The undo state keeps it along with the clip that
        // DeleteAnimationClip returns.
        int deletedIndex = AnimationManager.Instance.animationClips.IndexOf(editingClip);
        BotAnimationClip nextClip = AnimationManager.Instance.DeleteAnimationClip(editingClip);

        StudioUndo.Instance.RegisterCommandState(new AnimatonClipDeletedCommandState(deletedClip, nextClip, deletedIndex));
        EventsManager.Instance.SendEvent(new UIEvent_HideEditClipModal(false, null));
    }

    /// <summary>
    /// Closing discards all temp values; nothing is applied or recorded.
    /// </summary>
    public void Close() {
        EventsManager.Instance.SendEvent(new UIEvent_HideEditClipModal(false, null));
    }

    public void InternalSetToDefaultClip() {
    }

    public void InternalClearDefaultClips() {

    }
}
