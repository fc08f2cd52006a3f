/*
 * Undoable move of one pose-blend weight point. It stores the old and new position and raises a
 * weight-point-changed event after each write.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class PoseBlendWeightPointModifiedCommandState : PoseBlendCommandState
{
    public PoseBlend.PoseBlendWeightPoint weightPoint;
    public Vector3 oldPosition;
    public Vector3 newPosition;

    public PoseBlendWeightPointModifiedCommandState(PoseBlend poseBlend, PoseBlend.PoseBlendWeightPoint weightPoint, Vector3 oldPosition)
    {
        this.poseBlend = poseBlend;
        this.weightPoint = weightPoint;
        this.oldPosition = oldPosition;
        // newPosition starts equal to oldPosition, so the command stays a no-op until the caller
        // sets the new position.
        this.newPosition = oldPosition;
    }

    public override void Apply()
    {
        weightPoint.position = newPosition;
        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendWeightPointChanged(poseBlend, new List<PoseBlend.PoseBlendWeightPoint> { weightPoint }));
    }

    public override string GetName()
    {
        return "Pose Blend Target Pose Position Changed";
    }

    public override void Revert()
    {
        weightPoint.position = oldPosition;
        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendWeightPointChanged(poseBlend, new List<PoseBlend.PoseBlendWeightPoint> { weightPoint }));
    }

    public override bool IsEquivilent()
    {
        // Unity's Vector3 == is approximate, so positions a tiny distance apart count as equal.
        return oldPosition == newPosition;
    }
}
