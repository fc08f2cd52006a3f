/*
 * Undoable switch of a pose blend between one and two dimensions, storing only the new setting.
 * Both directions set the dimension, raise a dimension-changed event and then reinitialize the
 * pose from the driver's current target.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class PoseBlendDimensionsChangedCommandState : PoseBlendCommandState
{
    public PoseBlend.BlendDimensions newDimensions;

    public PoseBlendDimensionsChangedCommandState(PoseBlend poseBlend, PoseBlend.BlendDimensions newDimensions)
    {
        this.poseBlend = poseBlend;
        this.newDimensions = newDimensions;
    }

    public override void Apply()
    {
        poseBlend.blendDimensions = newDimensions;
        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendChangedDimensions(poseBlend));

        // The current target is cast with as, so a target of another type is passed on as null.
        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    public override string GetName()
    {
        return "Pose Blend Dimensions Changed";
    }

    public override void Revert()
    {
        // The old setting is taken to be the other one: if newDimensions is OneDimension, Revert
        // sets TwoDimension, and any other value gives OneDimension.
        poseBlend.blendDimensions = newDimensions == PoseBlend.BlendDimensions.OneDimension ? PoseBlend.BlendDimensions.TwoDimension : PoseBlend.BlendDimensions.OneDimension;
        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendChangedDimensions(poseBlend));

        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }
}
