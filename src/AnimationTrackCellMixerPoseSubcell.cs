using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using System.Collections.Generic;
using System;

#nullable enable

/// <summary>
/// Used for the graph az well as indopee,
/// where the movment inputs are drawn for a mixer's
/// pose movements
/// </summary>
public class AnimationTrackCellMixerPoseSubcell : MonoBehaviour
{
    /// <summary>
    /// A label containing the name of this pose
    /// </summary>
    [SerializeField] TextMeshProUGUI nameLabel;

    /// <summary>
    /// The center of the target keyframe, for use in dragging operations from the parent cell
    /// (as it stands, graph view drags all the keyframes for this pose despite being initiated 
    /// on the track for the whole mixer)
    /// </summary>
    public RectTransform keyframeCenter = null!;

    /// <summary>
    /// UI element for the displying the movement in this pose as a float
    /// </summary>
    public StudioFloatInputField inputField = null!;

    /// <summary>
    /// Display region behind the input field
    /// </summary>
    public Image graphMovementBackground = null!;

    /// <summary>
    /// Image for displaying the keyframe, inactive
    /// </summary>
    public Image kf1 = null!;

    /// <summary>
    /// Image for displaying the keyframe, currently active
    /// </summary>
    public Image kf2 = null!;

    /// <summary>
    /// Displayed color when the keyframe for the pose is inactive
    /// </summary>
    Color originalColor1;

    /// <summary>
    /// Displayed color when the keyframe for the pose is active
    /// </summary>
    Color originalColor2;

    /// <summary>
    /// The mixer (animatable)
    /// </summary>
    PoseMixer poseMixer;

    /// <summary>
    /// The pose targetted by this element
    /// </summary>
    TargetPose targetPose;

    /// <summary>
    /// The index of the pose in the poses list on the mixer
    /// </summary>
    int internalIndex;

    /// <summary>
    /// The track for the mixer (note that inputs are keyed for the mixer as a whole)
    /// </summary>
    BotAnimationTrack animationTrack;

    /// <summary>
    /// The UI element for the whole mixer track
    /// </summary>
    AnimationTrackCell trackCell;

    /// <summary>
    /// Stores the mixer track, the mixer and the pose index. The input field reads and writes only
    /// the value at that index.
    /// </summary>
    internal void Configure(BotAnimationTrack animationTrack, PoseMixer poseMixer, int index, AnimationTrackCell trackCell)
    {
        this.trackCell = trackCell;
        this.animationTrack = animationTrack;
        this.poseMixer = poseMixer;
        targetPose = poseMixer.targetPoses[index];
        internalIndex = index;

        nameLabel.text = targetPose.Name;

        // Keeps the prefab's keyframe colours so SetDope can restore them after graph colouring
        // has replaced them.
        originalColor1 = kf1.color;
        originalColor2 = kf2.color;


        // The last value shown, rounded to 2 places. An edit that only matches this value is
        // ignored, so no jog or event is sent.
        float lastInputedTextFloat = GetValueForLastInput(internalIndex);

        inputField.Configure(() =>
        {
            //movement request
            if (animationTrack.animatable == null)
                return 0;

            lastInputedTextFloat = GetValueForLastInput(internalIndex);
            return lastInputedTextFloat;
        },
        (float newMovement) =>
        {
            //movement changed
            newMovement = Mathf.Clamp(newMovement, 0, 1);

            if (animationTrack.animatable == null)
                return;

            // Skips the jog when the value has not really changed, such as on a focus change with
            // the same text.
            if (Mathf.Approximately(lastInputedTextFloat, newMovement) == true)
                return;


            //get the current movement as a float - the mixer is "dimensional"
            //because it will have as many movement values as it has poses
            DimensionalMovementDriverTarget dimensionalTarget = animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip!.FPS)) as DimensionalMovementDriverTarget;
            
            //the target will be the same as the current, except we'll update one valuge
            List<MovementDriverTarget> driverTargets = new List<MovementDriverTarget>();
            // Rebuilds the full target for every dimension, keeping the other poses' current
            // values and replacing only this pose's value.
            for (int i = 0; i < poseMixer.GetNumberOfTotalDimensions(); i++)
            {
                if(i != internalIndex)
                {
                    driverTargets.Add(dimensionalTarget!.targetMovements[i]);
                }
                else
                {
                    driverTargets.Add(new MovementDriverTarget(poseMixer.GetAnimatableDriver(), newMovement));
                }
            }

            //jog the "driven" mixer to that movement
            List<IAnimatableDriverTarget> jog = new List<IAnimatableDriverTarget>() { new DimensionalMovementDriverTarget(poseMixer.GetAnimatableDriver(), driverTargets) };
            // Jogs the whole mixer with one dimensional target. The event carries the pose index
            // so a keyframe can be made for this pose only.
            Jogger.SendJog(jog);
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(jog, internalIndex));
            // Reads the value back after the jog, so the next comparison uses what the driver now
            // reports.
            lastInputedTextFloat = GetValueForLastInput(internalIndex);
        },
        () =>
        {
            //undo state call for driver value
            MovementKeyframe? movementKeyframe = (animationTrack as DimensionalAnimationTrack).internalTracks[internalIndex].GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) as MovementKeyframe;
            // With no keyframe on the selected frame there is no undo state, and the edit is only
            // a jog.
            if (movementKeyframe != null)
                return new MovementKeyframeEditedCommandState(movementKeyframe);
            return null;
        },
        (ICommandState command, float movement) =>
        {
            //undo state completion for driver value
            if (command != null)
                ((MovementKeyframeEditedCommandState)command).newMovement = movement;
        }, null);

        // When focus leaves, the stored value is refreshed from the track, so editing the same
        // value again is not skipped by mistake.
        inputField.OnFocusEnd += () =>
        {
            lastInputedTextFloat = GetValueForLastInput(internalIndex);
        };
    }

    /// <summary>
    /// Color the component to match the graph
    /// </summary>
    /// <param name="colorsProvider"></param>
    internal void UpdateColor(AnimationTrackColors colorsProvider)
    {
        // Uses the internal track for this pose, so the row matches the curve colour of that pose
        // in the graph.
        var colors = colorsProvider.GetTrackColorsForTrack((animationTrack as DimensionalAnimationTrack)!.internalTracks[internalIndex]);
        graphMovementBackground.color = colors.secondary;
        kf1.color = colors.primary;
        kf2.color = colors.secondary;
    }

    /// <summary>
    /// Show or hide the input field depending on validity
    /// </summary>
    /// <param name="valid"></param>
    /// <param name="animated"></param>
    internal void UpdateValidState(bool valid, bool animated)
    {
        inputField.transform.parent.gameObject.SetActive(valid);
    }

    /// <summary>
    /// Get the movement value to use
    /// </summary>
    /// <param name="internalIndex"></param>
    /// <returns></returns>
    float GetValueForLastInput(int internalIndex)
    {
        // Rounds to 2 places, the same as the displayed text. For example 0.4567 becomes 0.46, so
        // Approximately compares like with like.
        return (float)Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip!.FPS)) as DimensionalMovementDriverTarget)!.targetMovements[internalIndex].targetMovement,2);
    }

    internal void SetDope()
    {
        graphMovementBackground.gameObject.SetActive(false);
        kf1.color = originalColor1;
        kf2.color = originalColor2;
    }

    internal void SetGraph()
    {
        graphMovementBackground.gameObject.SetActive(true);
    }

    /// <summary>
    /// Adds a keyframe for this pose only, by passing its index to the parent cell.
    /// </summary>
    public void HandleKeyframeClick()
    {
        trackCell.HandleAddKeyframeClicked(internalIndex);
    }
}
