using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for how a joint's link settles a conflict between joint home and motor home. Made
/// after the change; the strategy has two values, so the old one is the other.
/// </summary>
public class JointConflictResoltionChanged : PartCommandState
{
    public ArticulationJoint joint;
    public MotorJointLink.ConflictResolutionStrategy oldStrategy;
    public MotorJointLink.ConflictResolutionStrategy newStrategy;

    public JointConflictResoltionChanged(ArticulationJoint joint, MotorJointLink.ConflictResolutionStrategy newStrategy)
    {
        target = joint;
        this.joint = joint;
        this.newStrategy = newStrategy;
        oldStrategy = newStrategy == MotorJointLink.ConflictResolutionStrategy.UseMotorHome
            ? MotorJointLink.ConflictResolutionStrategy.UsePrimaryJointHome
            : MotorJointLink.ConflictResolutionStrategy.UseMotorHome;
    }

    public override void Apply()
    {
        Set(newStrategy);
    }

    public override void Revert()
    {
        Set(oldStrategy);
    }

    private void Set(MotorJointLink.ConflictResolutionStrategy strategy)
    {
        if (joint.motorLink == null)
        {
            return;
        }
        joint.motorLink.conflictResolutionStrategy = strategy;
        EventsManager.Instance.SendEvent(new UIEvent_MotorLinkConflictResolutionStrategyChanged(joint.motorLink));
    }

    public override bool IsEquivilent()
    {
        return oldStrategy == newStrategy;
    }

    public override string GetName()
    {
        return "Joint Conflict Resolution";
    }
}
