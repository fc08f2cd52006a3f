/*
 * Shows and edits a curved event track through one float input from 0 to 1. The input is bound to
 * the track's movement driver target at the selected frame, rounded to two decimals. A new value
 * is jogged as a single movement target, and when a keyframe exists at that frame, the edit is
 * recorded in a keyframe edit command. The view-mode overrides show the graph background only in
 * graph mode, the expand toggle shows or hides a marker spacer, and the input row follows the
 * valid state.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTrackCellCurvedEvent : AnimationTrackCell
{
    public StudioFloatInputField movementInputField;

    public Image graphMovementBackground;

    [SerializeField]
    private GameObject markerSpacer;
    public GameObject inputTextParent;

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        trackName.text = (animationTrack.animatable as Part).Name;

        // Captured by the closures below and refreshed by the getter, the setter and focus end;
        // the setter compares against it to skip a repeated value.
        float lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS)) as MovementDriverTarget).targetMovement, 2);

        movementInputField.Configure(
            () =>
            {
                if (this.animationTrack.animatable == null)
                {
                    return 0;
                }
                lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS)) as MovementDriverTarget).targetMovement, 2);
                return lastInputedTextFloat;
            },
            (newMovement) =>
            {
                // Clamped into 0 to 1 before the comparison, so 1.4 is handled as 1.
                newMovement = Mathf.Clamp(newMovement, 0f, 1f);
                if (this.animationTrack.animatable == null)
                {
                    return;
                }

                //if it's the same as former value, just return
                if (Mathf.Approximately(lastInputedTextFloat, newMovement))
                {
                    return;
                }

                // A single movement target on the animatable's driver; the same list is jogged and
                // then broadcast as a keyframe-eligible jog.
                List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
                targets.Add(new MovementDriverTarget(animationTrack.animatable.GetAnimatableDriver(), newMovement));
                Jogger.SendJog(targets);

                EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));

                lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS)) as MovementDriverTarget).targetMovement, 2);
            },
            () =>
            {
                // Returns null when the selected frame has no movement keyframe, and the edit
                // callback then does nothing.
                MovementKeyframe keyframe = animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) as MovementKeyframe;
                if (keyframe != null)
                {
                    return new MovementKeyframeEditedCommandState(keyframe);
                }
                return null;
            },
            (command, movement) =>
            {
                if (command != null)
                {
                    (command as MovementKeyframeEditedCommandState).newMovement = movement;
                }
            },
            null
        );

        movementInputField.OnFocusEnd += () =>
        {
            lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS)) as MovementDriverTarget).targetMovement, 2);
        };

        // The expand icon is always hidden for this track.
        expandImageGO.SetActive(false);
    }

    protected override void SetDope()
    {
        graphMovementBackground.gameObject.SetActive(false);
        base.SetDope();
    }
    protected override void SetSimulate()
    {
        graphMovementBackground.gameObject.SetActive(false);
        base.SetSimulate();
    }
    protected override void SetGraph()
    {
        graphMovementBackground.gameObject.SetActive(true);
        base.SetGraph();
    }

    /// <summary>
    /// The spacer is set from isExpanded as it stands before base.ToggleExpand runs.
    /// </summary>
    public override void ToggleExpand(bool playTweener)
    {
        markerSpacer.SetActive(!isExpanded);
        base.ToggleExpand(playTweener);
    }

    public override void UpdateValidState(bool animated)
    {
        base.UpdateValidState(animated);
        inputTextParent.SetActive(valid);
    }
}
