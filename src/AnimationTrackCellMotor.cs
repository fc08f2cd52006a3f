using System;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

/// <summary>
/// The animation track UI element when viewing tracks for a motor.
/// </summary>
public class AnimationTrackCellMotor : AnimationTrackCell
{
    /// <summary>
    /// The input field for working with this motor's single movement float value as a float
    /// </summary>
    public StudioFloatInputField movementInputField = null!;

    /// <summary>
    /// The expanded motor sub-cell template
    /// </summary>
    public AnimationTrackMotorSubcell motorSubcell = null!;

    /// <summary>
    /// Displayed background when in graph mode
    /// </summary>
    public Image graphMovementBackground = null!;

    /// <summary>
    /// A label for the icon to ddisplay when not in graph modes, representing the motor's unit type
    /// </summary>
    public Image motorIcon = null!;

    /// <summary>
    /// Utility class that provides icons by
    /// motor unit type
    /// </summary>
    public SerializedIconProvider iconProvider = null!;

    /// <summary>
    /// reference to th game object containing the movement input field
    /// </summary>
    public GameObject inputTextParent = null!;

    /// <summary>
    /// The motor this track cell represents
    /// </summary>
    Motor motor = null!;

    /// <summary>
    /// The motor is set before base.Configure for the same reason as the mixer: the base may need
    /// it.
    /// </summary>
    public override void Configure(TonicTreeViewItem item)
    {
        motor = (((item.data as AnimationTrackCellTreeViewItemData)!.track.animatable) as Motor)!;
        base.Configure(item);

        trackName.text = motor.Name;

        // The value shown, rounded to 2 places. New input that equals it is treated as no change.
        float lastInputedTextFloat = (float)Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip!.FPS)) as MovementDriverTarget)!.targetMovement, 2);

        movementInputField.Configure(() =>
        {
            //movement request
            if (animationTrack.animatable == null)
                return 0;

            lastInputedTextFloat = (float)Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip!.FPS)) as MovementDriverTarget)!.targetMovement, 2);
            return lastInputedTextFloat;
        },
        (float newMovement) =>
        {
            //movement changed
            newMovement = Mathf.Clamp(newMovement, 0, 1);

            if (animationTrack.animatable == null)
                return;

            // Ignores input that is unchanged from the last shown value, so no jog or keyframe
            // event is sent.
            if (Mathf.Approximately(lastInputedTextFloat, newMovement) == true)
                return;

            List<IAnimatableDriverTarget> jog = new List<IAnimatableDriverTarget>() { new MovementDriverTarget(motor.GetAnimatableDriver(), newMovement) };

            //only jog if not invalid position
            if (!animationTrack.parentClip!.GetInvalidAnimationTracks().Contains(animationTrack))
                Jogger.SendJog(jog);
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(jog));
            // Refreshes the stored value from the track after the jog.
            lastInputedTextFloat = (float)Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip!.FPS)) as MovementDriverTarget)!.targetMovement, 2);
        },
        () =>
        {
            //undo state call for driver value
            MovementKeyframe? movementKeyframe = animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) as MovementKeyframe;
            // An undo state is recorded only when a keyframe exists on the selected frame.
            if (movementKeyframe != null)
                return new MovementKeyframeEditedCommandState(movementKeyframe);
            return null;
        },
        (ICommandState command, float movement) =>
        {
            //undo state completion for driver value
            if (command != null)
                ((MovementKeyframeEditedCommandState)command).newMovement = movement;
        },
        null);

        movementInputField.OnFocusEnd += () =>
        {
            lastInputedTextFloat = (float)Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip!.FPS)) as MovementDriverTarget)!.targetMovement, 2);
        };

        // The template is kept hidden; DrawSubcells creates the visible copy.
        motorSubcell.gameObject.SetActive(false);

        iconProvider.SetIcon(motorIcon, motor);
    }

    /// <summary>
    /// Starts a new list each time it draws and makes exactly one motor subcell from the template.
    /// </summary>
    protected override void DrawSubcells()
    {
        spawnedSubcells = new List<AnimationTrackBaseSubcell>();
        // The template is switched on before cloning so the copy starts active. It is switched
        // off again after cloning.
        motorSubcell.gameObject.SetActive(true);
        var subCell = Instantiate(motorSubcell.gameObject, subcellParent).GetComponent<AnimationTrackMotorSubcell>();
        motorSubcell.gameObject.SetActive(false);
        subCell.Configure(motor);
        spawnedSubcells.Add(subCell);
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

    public override void UpdateValidState(bool animated)
    {
        base.UpdateValidState(animated);
        // The input field is hidden while the track is invalid.
        inputTextParent.SetActive(valid);
    }
}
