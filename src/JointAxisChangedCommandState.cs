using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for the axis a joint moves along or around. The old axis is read at construction;
/// newAxis is set by the caller once the edit is done.
/// </summary>
public class JointAxisChangedCommandState : PartCommandState
{
    public ArticulationJoint joint;
    public ArticulationJoint.AxisType oldAxis;
    public ArticulationJoint.AxisType newAxis;

    public JointAxisChangedCommandState(ArticulationJoint joint)
    {
        target = joint;
        this.joint = joint;
        oldAxis = joint.axis;
        newAxis = oldAxis;
    }

    public override void Apply()
    {
        SetAxis(newAxis);
    }

    public override void Revert()
    {
        SetAxis(oldAxis);
    }

    private void SetAxis(ArticulationJoint.AxisType axis)
    {
        joint.axis = axis;
        EventsManager.Instance.SendEvent(new UIEvent_ArticulationJointAxisChanged(joint));
    }

    public override bool IsEquivilent()
    {
        return oldAxis == newAxis;
    }

    public override string GetName()
    {
        return "Joint Axis";
    }
}
