using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for one offset of a joint (an end of travel or its home). newValue is set by the
/// caller once the edit is done.
/// </summary>
public class JointOffsetChangedCommandState : PartCommandState
{
    public ArticulationJoint joint;
    public float oldValue;
    public float newValue;
    public ArticulationJoint.OffsetType offsetType;

    public JointOffsetChangedCommandState(ArticulationJoint joint, float oldValue, ArticulationJoint.OffsetType offsetType)
    {
        target = joint;
        this.joint = joint;
        this.oldValue = oldValue;
        this.newValue = oldValue;
        this.offsetType = offsetType;
    }

    /// <summary>
    /// A home offset is a move relative to the current home, so undo moves it back by the same
    /// amount; end offsets are absolute values.
    /// </summary>
    public override void Apply()
    {
        joint.ModifyOffset(offsetType == ArticulationJoint.OffsetType.Home ? newValue - oldValue : newValue, offsetType);
        EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(joint));
    }

    public override void Revert()
    {
        joint.ModifyOffset(offsetType == ArticulationJoint.OffsetType.Home ? oldValue - newValue : oldValue, offsetType);
        EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(joint));
    }

    public override bool IsEquivilent()
    {
        return oldValue == newValue;
    }

    public override string GetName()
    {
        return "Joint Offset";
    }
}
