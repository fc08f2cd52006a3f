/*
 * Drives a PoseMixer by holding a DimensionalMovementDriverTarget with one movement value per
 * target pose, in the same order as the mixer's list, and reads each value as that pose's blend
 * weight. The mixer calls UpdateCurrentTargetDimensions after changing its list, so values follow
 * their poses. The remaining members override base-class hooks that supply the posed animatables,
 * the poses touching a given animatable, and the weights.
 */
using System.Collections.Generic;
using UnityEngine;


public class PoseMixerAnimatableDriver : AbstractPoseBlendingAnimatableDriver
{
    PoseMixer poseMixer;

    /// <summary>
    /// Creates one zero movement per pose, so a fresh mixer starts with every weight at 0.
    /// </summary>
    public PoseMixerAnimatableDriver(PoseMixer poseMixer) : base(poseMixer)
    {
        this.poseMixer = poseMixer;
        var moves = new List<MovementDriverTarget>();
        for (int i = 0; i < poseMixer.targetPoses.Count; i++)
        {
            moves.Add(new MovementDriverTarget(this, 0));
        }
        lastExpressedTarget = new DimensionalMovementDriverTarget(this, moves);
    }

    /// <summary>
    /// The view is updated only when one exists, and it receives a clone rather than the driver's
    /// own target.
    /// </summary>
    public override void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        base.ExpressTarget(driverTarget);

        if (poseMixer.partView != null)
        {
            (poseMixer.partView as PoseMixerView).UpdateView(lastExpressedTarget.Clone() as DimensionalMovementDriverTarget);
        }
    }

    /// <summary>
    /// Matches by pose, not by index. A pose present in oldTargets keeps its previous movement
    /// object at its new position; any other pose gets 0.
    /// </summary>
    public void UpdateCurrentTargetDimensions(Dictionary<TargetPose, IAnimatableDriverTarget> oldTargets)
    {
        var newTarget = new DimensionalMovementDriverTarget(this, new List<MovementDriverTarget>());

        for (int i = 0; i < poseMixer.targetPoses.Count; i++)
        {
            if (oldTargets.ContainsKey(poseMixer.targetPoses[i]))
            {
                newTarget.targetMovements.Add(oldTargets[poseMixer.targetPoses[i]] as MovementDriverTarget);
            }
            else
            {
                newTarget.targetMovements.Add(new MovementDriverTarget(this, 0));
            }
        }

        lastExpressedTarget = newTarget;
    }

    public override IAnimatableDriverTarget GetHomeTarget()
    {
        return GetMinimumTarget();
    }

    protected override List<IAnimatable> GetAllPosedAnimatables()
    {
        return poseMixer.GetAllAnimatables();
    }

    protected override List<TargetPose> GetTargetPosesesWithAnimatable(IAnimatable animatable)
    {
        var toReturn = new List<TargetPose>();
        for (int i = 0; i < poseMixer.targetPoses.Count; i++)
        {
            if (poseMixer.targetPoses[i].GetCurrentPose(false).ContainsKey(animatable))
            {
                toReturn.Add(poseMixer.targetPoses[i]);
            }
        }
        return toReturn;
    }

    /// <summary>
    /// The weight of pose i is movement i, so the target must have at least as many movements as
    /// there are poses.
    /// </summary>
    public override Dictionary<TargetPose, float> GetWeightsOfTargetPosesForDriverTarget(DimensionalMovementDriverTarget driverTarget, IAnimatable animatableToFilterAgaisnt = null)
    {
        var toReturn = new Dictionary<TargetPose, float>();
        for (int i = 0; i < poseMixer.targetPoses.Count; i++)
        {
            toReturn.Add(poseMixer.targetPoses[i], driverTarget.targetMovements[i].targetMovement);
        }
        return toReturn;
    }

    protected override bool BlendAgainstHome()
    {
        return true;
    }
}
