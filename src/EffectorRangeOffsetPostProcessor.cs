/*
 * Shifts a follower motor's signal range in proportion to how far a leader motor has moved from
 * its home. The follower's movement is then re-expressed as a fraction of the widest range that
 * the shift can reach. GetRangeReductionAdditionMinMax gives the shifts at leader movement 0 and
 * 1, and GetFullPostProcessedRangeOfFollowerSignal adds them to the follower's limits.
 * GetProcessedTargetForLeaderTarget maps each follower sample into that widened range.
 * ExcecutePostProcess passes this per-sample mapping to MovementPostProcessorHelper. These methods
 * cast Follower and Leader to Motor, so they rely on Executable being true.
 */
using CalveVan;
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class EffectorRangeOffsetPostProcessor : IMovementPostProcessor
{
    /// <summary>
    /// Tolerance and sample rate handed to MovementPostProcessorHelper.ExecutePostProcess together
    /// with the per-sample mapping.
    /// </summary>
    private const float CURVE_FIT_ERROR = .01f;
    private const int SAMPLES_PER_SECOND = 60;
    public IAnimatable Follower { get; set; }
    public IAnimatable Leader { get; set; }

    public bool Executable => Follower != null && Leader != null && Follower is Motor && Leader is Motor;

    /// <summary>
    /// Scales the leader's GetSignalSizeDelta into the follower shift: 1 uses the full value, and 0
    /// leaves the follower range unshifted.
    /// </summary>
    public float rangeOffsetScaler = 1f;
    /// <summary>
    /// When true, a leader movement v is read as 1 - v before its distance from home is measured.
    /// </summary>
    public bool inverted = false;

    public EffectorRangeOffsetPostProcessor() {}
    public EffectorRangeOffsetPostProcessor(IAnimatable follower, IAnimatable leader)
    {
        Follower = follower;
        Leader = leader;
    }

    public Vector2Int GetFullPostProcessedRangeOfFollowerSignal()
    {
        Motor followerMotor = Follower as Motor;

        Vector2Int rangeReductionAdditionMinMax = GetRangeReductionAdditionMinMax();

        int newMin = followerMotor.GetMinSignal() + rangeReductionAdditionMinMax.x;
        int newMax = followerMotor.GetMaxSignal() + rangeReductionAdditionMinMax.y;

        return new Vector2Int(newMin, newMax);
    }


    public Vector2Int GetRangeReductionAdditionMinMax()
    {
        Motor motor = Leader as Motor;
        // Example: a delta of 1000, a scaler of 0.5 and a leader home of 0.25 give a shift of 500.
        // Left is then -125 and right is 375, the shifts when the leader sits at 0 and at 1.
        int signalSizeDelta = Mathf.RoundToInt(Mathf.RoundToInt(motor.GetSignalSizeDelta()) * rangeOffsetScaler);
        float leaderHomeValue = motor.GetHomeMovement();

        int leftAdjustment = Mathf.RoundToInt(-1 * leaderHomeValue * signalSizeDelta);
        int rightAdjustment = Mathf.RoundToInt((1 - leaderHomeValue) * signalSizeDelta);

        return new Vector2Int(leftAdjustment, rightAdjustment);
    }

    public IAnimatableDriverTarget GetProcessedTargetForLeaderTarget(IAnimatableDriverTarget followerTarget, IAnimatableDriverTarget leaderTarget)
    {
        Motor followerMotor = Follower as Motor;
        Motor leaderMotor = Leader as Motor;

        int signalSizeDelta = Mathf.RoundToInt(leaderMotor.GetSignalSizeDelta() * rangeOffsetScaler);

        Vector2Int fullPostProcessedRange = GetFullPostProcessedRangeOfFollowerSignal();
        IAnimatableDriverTarget processedFollowerTarget = followerTarget.Clone();

        //get the movement of the driver, and invert it if needed
        float leaderValue = (leaderTarget as MovementDriverTarget).targetMovement;
        if (inverted)
        {
            leaderValue = 1f - leaderValue;
        }

        //get the distance from the home movement, since home should always be stationary
        float homeValue = 0;
        // Home comes from the leader motor when the leader target has no driver, and otherwise
        // from the home target of the Leader's driver.
        if (leaderTarget.GetAnimatableDriver() == null)
        {
            homeValue = leaderMotor.GetHomeMovement();
        }
        else
        {
            homeValue = (Leader.GetAnimatableDriver().GetHomeTarget() as MovementDriverTarget).targetMovement;
        }
        // Only the offset from home shifts the follower, so a leader resting at home leaves the
        // follower range unchanged.
        float movementFromHome = leaderValue - homeValue;

        //multiply the delta of the position from home by the signal size delta to get the value to shift
        int rangeAdjustment = Mathf.RoundToInt(signalSizeDelta * movementFromHome);

        //shift the min and max by the delta
        int newMinSignal = followerMotor.GetMinSignal() + rangeAdjustment;
        int newMaxSignal = followerMotor.GetMaxSignal() + rangeAdjustment;

        //set the movement of the driver for this keyframe based on the value along the follower's new range
        float currentFollowerMovement = (processedFollowerTarget as MovementDriverTarget).targetMovement;
        // Example: follower limits 1000 to 2000, a shift of 500 and a leader home of 0.25 give a
        // full range of 875 to 2375. A leader at 0.75 is 0.5 from home, which shifts the range by
        // 250 to 1250 to 2250. A follower at 0.5 then gives a raw signal of 1750.
        float rawSignal = Mathf.Lerp(newMinSignal, newMaxSignal, currentFollowerMovement);
        // Continuing the example, (1750 - 875) / 1500 is about 0.583. InverseLerp clamps the
        // result to the range 0 to 1.
        float movementAlongFollowerRange = Mathf.InverseLerp(fullPostProcessedRange.x, fullPostProcessedRange.y, rawSignal);
        //return the new driver target
        return new MovementDriverTarget(followerTarget.GetAnimatableDriver(), movementAlongFollowerRange);
    }

    /// <summary>
    /// getMissingCurveTarget is forwarded unchanged, and the helper's result is returned as is.
    /// </summary>
    public List<IMovementCurve> ExcecutePostProcess(List<IMovementCurve> followerCurves, List<IMovementCurve> leaderCurves, Func<IAnimatableDriver, long, IAnimatableDriverTarget> getMissingCurveTarget = null)
    {
        return MovementPostProcessorHelper.ExecutePostProcess(
            this,
            followerCurves,
            leaderCurves,
            (IAnimatableDriverTarget followerTarget, IAnimatableDriverTarget leaderTarget) =>
                GetProcessedTargetForLeaderTarget(followerTarget, leaderTarget),
            getMissingCurveTarget,
            CURVE_FIT_ERROR,
            SAMPLES_PER_SECOND);
    }
}
