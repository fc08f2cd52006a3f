/*
 * Undoable edit of a pose blend's target poses, storing the weight points added and removed, each
 * with an index. Apply restores the added set and deletes the removed set, and Revert does the
 * mirror image with the two maps swapped. Each direction raises one added event per restored point
 * and a single removed event for all deleted points, then reinitializes the pose.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class PoseBlendPosesChangedCommandState : PoseBlendCommandState
{
    public Dictionary<PoseBlend.PoseBlendWeightPoint, int> addedPoses;
    public Dictionary<PoseBlend.PoseBlendWeightPoint, int> removedPoses;

    public PoseBlendPosesChangedCommandState(PoseBlend poseBlend, Dictionary<PoseBlend.PoseBlendWeightPoint, int> addedPoses, Dictionary<PoseBlend.PoseBlendWeightPoint, int> removedPoses)
    {
        this.poseBlend = poseBlend;
        this.addedPoses = addedPoses;
        this.removedPoses = removedPoses;
    }

    public override void Apply()
    {
        // Each weight point's stored index goes both to RestoreTargetPoses and to its added event.
        poseBlend.RestoreTargetPoses(addedPoses);

        foreach (var weightPoint in addedPoses.Keys)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseAdded(poseBlend, weightPoint, addedPoses[weightPoint]));
        }

        List<TargetPose> removedTargetPoses = new List<TargetPose>();
        List<PoseBlend.PoseBlendWeightPoint> removedWeightPoints = new List<PoseBlend.PoseBlendWeightPoint>();
        List<ISelectable> removedSelectables = new List<ISelectable>();

        // Each removed weight point yields its target pose for deletion, the point itself for the
        // event, and the same pose as a selectable to drop from the blend-target selection set.
        foreach (var weightPoint in removedPoses.Keys)
        {
            removedTargetPoses.Add(weightPoint.targetPose);
            removedWeightPoints.Add(weightPoint);
            removedSelectables.Add(weightPoint.targetPose);
        }

        // Poses are deleted and taken out of selection before the removed event is sent.
        poseBlend.DeletePoses(removedTargetPoses);
        StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(removedSelectables);

        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseRemoved(poseBlend, removedWeightPoints));

        // Reinitialization comes last, after both the adds and the deletes.
        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    public override string GetName()
    {
        return "Pose Blend Target Poses Changed";
    }

    public override void Revert()
    {
        // Revert first puts back what Apply deleted, then removes what Apply added.
        poseBlend.RestoreTargetPoses(removedPoses);

        foreach (var weightPoint in removedPoses.Keys)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseAdded(poseBlend, weightPoint, removedPoses[weightPoint]));
        }

        List<TargetPose> removedTargetPoses = new List<TargetPose>();
        List<PoseBlend.PoseBlendWeightPoint> removedWeightPoints = new List<PoseBlend.PoseBlendWeightPoint>();
        List<ISelectable> removedSelectables = new List<ISelectable>();

        foreach (var weightPoint in addedPoses.Keys)
        {
            removedTargetPoses.Add(weightPoint.targetPose);
            removedWeightPoints.Add(weightPoint);
            removedSelectables.Add(weightPoint.targetPose);
        }

        poseBlend.DeletePoses(removedTargetPoses);
        StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(removedSelectables);

        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseRemoved(poseBlend, removedWeightPoints));

        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    public override bool IsEquivilent()
    {
        // A no-op only when nothing was added and nothing was removed.
        return addedPoses.Count == 0 && removedPoses.Count == 0;
    }
}
