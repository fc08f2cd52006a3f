/*
 * Shows and edits a joint track through one float input from 0 to 1, read from the track's
 * movement driver target at the selected frame and rounded to two decimals. New values are jogged
 * through the joint's own driver. When the joint has a motor link, the expand icon stays visible
 * and DrawSubcells clones one motor subcell and one subcell per sibling joint from template
 * objects.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTrackCellJoint : AnimationTrackCell
{
    public StudioFloatInputField movementInputField;
    public AnimationTrackJointSubcell siblingJointSubcell;
    public AnimationTrackMotorSubcell motorSubcell;

    public GameObject inputTextParent;

    public Image graphMovementBackground;

    ArticulationJoint joint;

    public override void Configure(TonicTreeViewItem item)
    {
        // The joint is read from the item data before base.Configure, and Configure, DrawSubcells
        // and the setter all use it.
        joint = ((AnimationTrackCellTreeViewItemData)item.data).track.animatable as ArticulationJoint;

        base.Configure(item);
        trackName.text = joint.Name;

        // Captured by the getter, setter and focus-end closures; the setter compares against it to
        // skip a repeated value.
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
                // Clamped into 0 to 1 before the comparison, so -0.3 is handled as 0.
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

                List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
                // Jogs through the joint's driver, not through the track's animatable.
                targets.Add(new MovementDriverTarget(joint.GetAnimatableDriver(), newMovement));
                Jogger.SendJog(targets);

                EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));

                lastInputedTextFloat = (float)System.Math.Round((animationTrack.GetDriverTarget(AnimationTimeUtils.FrameToMS(AnimationManager.Instance.SelectedFrame, AnimationManager.Instance.selectedAnimationClip.FPS)) as MovementDriverTarget).targetMovement, 2);
            },
            () =>
            {
                // Returns null when the selected frame has no movement keyframe, and the edit
                // callback then leaves the command alone.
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


        // Expanding only has content when a motor link exists, because DrawSubcells adds subcells
        // only in that case.
        if (joint.motorLink == null)
        {
            expandImageGO.SetActive(false);
        }
        // The two templates stay inactive in the row itself; only their clones are shown.
        siblingJointSubcell.gameObject.SetActive(false);
        motorSubcell.gameObject.SetActive(false);
    }

    protected override void DrawSubcells()
    {
        // A fresh list is made on each call, holding the clones spawned by this draw.
        spawnedSubcells = new List<AnimationTrackBaseSubcell>();

        if (joint.motorLink != null)
        {
            // The template is switched on just for cloning and then off again, so the clone starts
            // active while the template stays hidden.
            motorSubcell.gameObject.SetActive(true);
            AnimationTrackMotorSubcell subcell = GameObject.Instantiate(motorSubcell.gameObject, subcellParent).GetComponent<AnimationTrackMotorSubcell>();
            subcell.Configure(joint.motorLink.motor);
            spawnedSubcells.Add(subcell);
            motorSubcell.gameObject.SetActive(false);

            // Sibling joints are listed only when the joint has a motor link, one cloned subcell
            // each, after the motor subcell.
            foreach (ArticulationJoint sibling in joint.GetSiblings())
            {
                siblingJointSubcell.gameObject.SetActive(true);
                AnimationTrackJointSubcell jointSubcell = GameObject.Instantiate(siblingJointSubcell.gameObject, subcellParent).GetComponent<AnimationTrackJointSubcell>();
                jointSubcell.Configure(sibling);
                spawnedSubcells.Add(jointSubcell);
                siblingJointSubcell.gameObject.SetActive(false);
            }
        }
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
        inputTextParent.SetActive(valid);
    }
}
