/*
 * Records the removal of a movement post-processor. The leader and follower are passed in and
 * stored here, so Revert can reattach the processor to those same parts. Apply removes it from the
 * leader and then from the follower. Revert sets it on the follower and then adds it on the
 * leader.
 */
using UnityEngine;

public class PostProcessorRemovedCommandState : MotorCommandState
{
    public IMovementPostProcessor processor;

    public IAnimatable leader;
    public IAnimatable follower;

    public PostProcessorRemovedCommandState(IMovementPostProcessor processor, IAnimatable leader, IAnimatable follower)
    {
        this.processor = processor;
        this.leader = leader;
        this.follower = follower;
    }

    public override void Apply() {
        (leader as EffectorPart).RemovePostProcessorAsLeader(processor);
        (follower as EffectorPart).RemovePostProcessorAsFollower(processor);
    }

    public override void Revert()
    {
        (follower as EffectorPart).SetPostProcessorAsFollower(processor);
        (leader as EffectorPart).AddPostProcessorAsLeader(processor);
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Remove Motor Part Post Processor";
    }

    public override bool IsEquivilent()
    {
        // Always false, so every removal counts as a change.
        return false;
    }
}
