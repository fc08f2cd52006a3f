/*
 * Shows and edits a color track as three integer inputs from 0 to 255, each bound to one channel's
 * internal track. Stored movements run from 0 to 1, so inputs divide by 255 and reads multiply by
 * 255 and round. Setting a channel rebuilds a three-part dimensional target with only that channel
 * replaced and jogs it, like the blend row. Each frame, Update sets the swatch from the driver's
 * current target.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTrackCellColor : AnimationTrackCell
{
    IAnimatable animatable;

    public Image colorImage;

    public StudioIntInputField inputRed;
    public Image graphMovementBackgroundRed;

    public StudioIntInputField inputGreen;
    public Image graphMovementBackgroundGreen;

    public StudioIntInputField inputBlue;
    public Image graphMovementBackgroundBlue;

    public override void Configure(TonicTreeViewItem item)
    {
        animatable = ((AnimationTrackCellTreeViewItemData)item.data).track.animatable;

        base.Configure(item);

        trackName.text = (animatable as Part).Name;


        // Index 0, 1 and 2 are positions both in internalTracks and in targetMovements, one per
        // field.
        ConfigureInputField(inputRed, 0);
        ConfigureInputField(inputGreen, 1);
        ConfigureInputField(inputBlue, 2);
    }

    protected override void Update()
    {
        base.Update();

        // Uses the driver's current target instead of the selected frame, so the swatch follows
        // jogs as they happen.
        Color colorForKeyframe = ColorDriverTargetUtil.DimensionalTargetToColor(animationTrack.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);

        // Assigns only when the color differs, so an unchanged color is not written again each
        // frame.
        if (colorImage.color != colorForKeyframe)
        {
            colorImage.color = colorForKeyframe;
        }
    }

    private void ConfigureInputField(StudioIntInputField field, int index)
    {

        // Captured by the getter, setter and focus-end closures; the setter compares against it to
        // skip a repeated value.
        int lastInputInt = GetValueForLastInput(index);

        field.Configure(
            //get value action
            () =>
            {
                
                if (this.animationTrack.animatable == null)
                {
                    return 0;
                }
                lastInputInt = GetValueForLastInput(index);
                return lastInputInt;
            },

            //set value action
            (newColor) =>
            {
                // Clamped and then rounded, so 300 becomes 255 and -5 becomes 0, before the
                // integer comparison below.
                newColor = Mathf.RoundToInt(Mathf.Clamp(newColor, 0f, 255f));

                if (this.animationTrack.animatable == null)
                {
                    return;
                }

                //if it's the same as former value, just return
                if (lastInputInt == newColor)
                {
                    return;
                }

                DimensionalMovementDriverTarget current = animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS)) as DimensionalMovementDriverTarget;


                var movements = new List<MovementDriverTarget>();

                // Always builds exactly three channel targets; the two not being edited are copied
                // from the current target at the selected frame.
                for(int i = 0; i < 3; i++)
                {
                    if (i != index)
                    {
                        movements.Add(current.targetMovements[i]);
                    }
                    else
                    {
                        // Scaled to the 0 to 1 movement range, e.g. 51 becomes 0.2.
                        movements.Add(new MovementDriverTarget(animatable.GetAnimatableDriver(), newColor / 255f));
                    }
                }

                var targets = new List<IAnimatableDriverTarget>() { new DimensionalMovementDriverTarget(animatable.GetAnimatableDriver(), movements) };

                Jogger.SendJog(targets);


                EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));

                lastInputInt = GetValueForLastInput(index);
            },

            //start command
            () =>
            {
                MovementKeyframe keyframe = (animationTrack as DimensionalAnimationTrack).internalTracks[index].GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) as MovementKeyframe;
                if (keyframe != null)
                {
                    return new MovementKeyframeEditedCommandState(keyframe);
                }
                return null;
            },

            //edit command
            (command, color) =>
            {
                if (command != null)
                {
                    (command as MovementKeyframeEditedCommandState).newMovement = color / 255f;
                }
            },

            //close command

            null
        );

        field.OnFocusEnd += () =>
        {
            lastInputInt = GetValueForLastInput(index);
        };
    }

    /// <summary>
    /// Reads the channel's internal track at the selected frame's time in milliseconds and scales
    /// by 255, e.g. a movement of 0.2 reads as 51.
    /// </summary>
    private int GetValueForLastInput(int internalIndex)
    {
        long timeMS = AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS);
        return Mathf.RoundToInt(((animationTrack as DimensionalAnimationTrack).internalTracks[internalIndex].GetDriverTarget(timeMS) as MovementDriverTarget).targetMovement * 255f);
    }
}
