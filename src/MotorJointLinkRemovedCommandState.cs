using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for unlinking a motor from a joint. The link object is kept, so undo registers the
/// same link with both sides again.
/// </summary>
public class MotorJointLinkRemovedCommandState : MotorCommandState
{
    public MotorJointLink motorLink;

    public MotorJointLinkRemovedCommandState(MotorJointLink motorLink)
    {
        this.motorLink = motorLink;
        target = motorLink.articulationJoint;
        motor = motorLink.motor;
    }

    public override void Apply()
    {
        motorLink.DeregisterWithJointAndMotor();
        EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkDeleted(motorLink.motor, motorLink.articulationJoint));
    }

    public override void Revert()
    {
        motorLink.RegisterWithJointAndMotor();
        EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkChanged(motorLink));
    }

    public override string GetName()
    {
        return "Motor Link Removed";
    }
}
