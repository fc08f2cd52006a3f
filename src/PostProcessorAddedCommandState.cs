/*
 * Records the attachment of a movement post-processor between a leader and a follower effector
 * part, optionally replacing an existing processor. Apply first detaches the replaced processor
 * from its own parts, then attaches the new one. Revert runs those steps in reverse, so the old
 * processor is reattached only after the new one is removed. IsEquivilent is always false.
 */
using UnityEngine;

public class PostProcessorAddedCommandState : MotorCommandState
{
    public IMovementPostProcessor processor;
    public IMovementPostProcessor replacedProcessor;

    public override void Apply()
    {
        // The replaced processor is detached through its own parts, since its leader may differ
        // from the new processor's.
        if(replacedProcessor != null) {
            (replacedProcessor.Follower as EffectorPart).RemovePostProcessorAsFollower(replacedProcessor);
            (replacedProcessor.Leader as EffectorPart).RemovePostProcessorAsLeader(replacedProcessor);
        }

        (processor.Follower as EffectorPart).SetPostProcessorAsFollower(processor);
        (processor.Leader as EffectorPart).AddPostProcessorAsLeader(processor);
    }

    /// <summary>
    /// The new processor is detached before the replaced one is restored, which mirrors the order
    /// used in Apply.
    /// </summary>
    public override void Revert()
    {
        (processor.Follower as EffectorPart).RemovePostProcessorAsFollower(processor);
        (processor.Leader as EffectorPart).RemovePostProcessorAsLeader(processor);

        if(replacedProcessor != null) {
            (replacedProcessor.Follower as EffectorPart).SetPostProcessorAsFollower(replacedProcessor);
            (replacedProcessor.Leader as EffectorPart).AddPostProcessorAsLeader(replacedProcessor);
        }
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Add Motor Part Post Processor";
    }

    public override bool IsEquivilent()
    {
        return false;
    }

    /// <summary>
    /// replacedProcessor may be null when nothing was replaced, and both Apply and Revert check for
    /// that.
    /// </summary>
    public PostProcessorAddedCommandState(IMovementPostProcessor processor, IMovementPostProcessor replacedProcessor)
    {
        this.processor = processor;
        this.replacedProcessor = replacedProcessor;
    }
}
