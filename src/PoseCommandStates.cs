/*
 * Undo states for target poses, sharing a base that holds the pose, sits in the Configure domain
 * and by default is never a no-op. One state changes a single animatable's target and shows the
 * change through a jog. The other swaps the pose's whole animatable-to-target map between an old
 * and a new snapshot.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public abstract class PoseCommandState : ICommandState
{
    public TargetPose targetPose;

    public abstract void Apply();

    public abstract bool EffectsSaveState();

    public abstract string GetName();

    public abstract void Revert();

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public virtual bool IsEquivilent()
    {
        return false;
    }

    protected PoseCommandState(TargetPose targetPose)
    {
        this.targetPose = targetPose;
    }
}

public class TargetPoseAnimatableModifiedCommandState : PoseCommandState
{
    public IAnimatable animatable;
    public IAnimatableDriverTarget oldTarget;
    public IAnimatableDriverTarget newTarget;

    private bool addedToTargetPoseThisCommand;

    /// <summary>
    /// newTarget starts equal to oldTarget, so the caller must assign it.
    /// addedToTargetPoseThisCommand marks an animatable that joined the pose in this step.
    /// </summary>
    public TargetPoseAnimatableModifiedCommandState(TargetPose targetPose, IAnimatable animatable, IAnimatableDriverTarget oldTarget, bool addedToTargetPoseThisCommand) : base(targetPose)
    {
        this.animatable = animatable;
        this.oldTarget = oldTarget;
        this.newTarget = oldTarget;
        this.addedToTargetPoseThisCommand = addedToTargetPoseThisCommand;
    }

    public override void Apply()
    {
        // Apply only sends a jog to the new target and a jog-began event; it writes nothing to the
        // pose itself.
        Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget>() { newTarget }));
        EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(new List<IAnimatableDriverTarget>() { newTarget }));
    }

    public override bool EffectsSaveState()
    {
        // Reports no effect on save state, unlike the commit state below.
        return false;
    }

    public override string GetName()
    {
        return "Target Pose Part Target Changed";
    }

    public override void Revert()
    {
        // An animatable that was already in the pose is jogged back to its old target. One added
        // by this command is instead deleted from the pose, announced as removed and jogged to its
        // driver's home target.
        if (!addedToTargetPoseThisCommand)
        {
            Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget>() { oldTarget }));
            EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(new List<IAnimatableDriverTarget>() { oldTarget }));
        }
        else
        {
            targetPose.DeleteAnimatable(new List<IAnimatable> { animatable }, true);
            EventsManager.Instance.SendEvent(new UIEvent_TargetPoseAnimatablesRemoved(targetPose, new List<IAnimatable> { animatable }));
            Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget>() { animatable.GetAnimatableDriver().GetHomeTarget() }));
        }
    }

    public override bool IsEquivilent()
    {
        // Both fields have an interface type, so == compares references: the command is a no-op
        // only while newTarget is the very same object as oldTarget.
        return oldTarget == newTarget;
    }
}

public class TargetPoseAnimatablePoseDataCommitedCommandState : PoseCommandState
{
    public Dictionary<IAnimatable, IAnimatableDriverTarget> oldPose;
    public Dictionary<IAnimatable, IAnimatableDriverTarget> newPose;

    /// <summary>
    /// Only the old snapshot is taken here; newPose stays null until the caller assigns it.
    /// </summary>
    public TargetPoseAnimatablePoseDataCommitedCommandState(TargetPose targetPose, Dictionary<IAnimatable, IAnimatableDriverTarget> oldPose) : base(targetPose)
    {
        this.oldPose = oldPose;
    }

    public override void Apply()
    {
        // The working copy is emptied and given the pose between StartSettingPose and
        // EndSettingPose, so the pose becomes exactly newPose. The event and ExpressPose run only
        // after EndSettingPose.
        targetPose.StartSettingPose(false);
        // The current keys are copied into a new list before deletion starts.
        targetPose.DeleteAnimatable(new List<IAnimatable>(targetPose.GetCurrentPose(true).Keys), true);
        targetPose.ProcessTargets(newPose);
        targetPose.EndSettingPose(true);
        EventsManager.Instance.SendEvent(new UIEvent_TargetPoseChangesCommited(targetPose));

        targetPose.ExpressPose();
    }

    public override bool EffectsSaveState()
    {
        return true;
    }

    public override string GetName()
    {
        return "Target Pose Changes Commited";
    }

    public override void Revert()
    {
        // Revert runs the same sequence as Apply, with oldPose in place of newPose.
        targetPose.StartSettingPose(false);
        targetPose.DeleteAnimatable(new List<IAnimatable>(targetPose.GetCurrentPose(true).Keys), true);
        targetPose.ProcessTargets(oldPose);
        targetPose.EndSettingPose(true);
        EventsManager.Instance.SendEvent(new UIEvent_TargetPoseChangesCommited(targetPose));

        targetPose.ExpressPose();
    }
}
