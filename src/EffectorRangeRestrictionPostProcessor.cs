using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;


/// <summary>
/// Clamps the follower's movement into a window that narrows as the leader enters its top or bottom
/// zone.
/// </summary>
public class EffectorRangeRestrictionPostProcessor : IMovementPostProcessor
{
    private const float CURVE_FIT_ERROR = .01f;
    private const int SAMPLES_PER_SECOND = 60;

    public IAnimatable Follower { get; set; }
    public IAnimatable Leader { get; set; }

    public bool Executable => Follower is Motor && Leader is Motor;

    // ---------------------------------------------------------------------
    //  USER PARAMETERS & DEFAULTS
    // ---------------------------------------------------------------------

    // Enable/disable top zone
    public bool useTopZone = true;
    // Leader's value *where the top zone starts* (1.0 = absolute top; default 0.7).
    // Raise toward 1.0 to delay restriction; lower toward 0 to start restriction sooner.
    public float leaderTopStart = 0.7f;
    // Leader's value *where the top zone ends* (1.0 = absolute top; default 1.0).
    // Above this value the restriction stays maxed (i.e. restriction "runs out").
    public float leaderTopEnd = 1.0f;
    // When leader is in the top zone, what the max follower can reach at full restriction (leaderTopEnd).
    public bool leaderTopRestrictsFollowerTop = true; // default true: go lower
    public float followerTopAtFullRestriction = 0.8f;

    // Enable/disable bottom zone
    public bool useBottomZone = true;
    // Leader's value where the bottom zone ends. Default is 0 (absolute bottom).
    public float leaderBottomEnd = 0.0f;
    // Leader's value *where the bottom zone starts* (0 = absolute bottom; default 0.3).
    public float leaderBottomStart = 0.3f;
    // When leader is in the bottom zone, what the min follower can reach at full restriction (leaderBottomEnd).
    public bool leaderBottomRestrictsFollowerBottom = true; // default true: go higher
    public float followerBottomAtFullRestriction = 0.2f;

    // ---------------------------------------------------------------------
    //  CONSTRUCTORS
    // ---------------------------------------------------------------------

    public EffectorRangeRestrictionPostProcessor(){ }

    public EffectorRangeRestrictionPostProcessor(IAnimatable follower, IAnimatable leader)
    {
        Debug.Log("Construct");
        Follower = follower;
        Leader = leader;
    }

    // ---------------------------------------------------------------------
    //  CORE LOGIC TO ADJUST FOLLOWER EACH TICK
    // ---------------------------------------------------------------------
    private IAnimatableDriverTarget ComputeRestrictedMovement(
        IAnimatableDriverTarget followerTarget,
        IAnimatableDriverTarget leaderTarget)
    {
        Debug.Log("Compute");
        var leaderMovement = leaderTarget as MovementDriverTarget;
        if (leaderMovement == null)
        {
            Debug.LogError("EffectorRangeRestrictionPostProcessor: Leader target must be MovementDriverTarget.");
            // If something's off, just pass follower target unmodified
            return followerTarget.Clone();
        }

        float leaderValue = leaderMovement.targetMovement;

        // ---------------------------------------------------------
        // 1) Compute our two floats:
        //    - topRestrictionAmount in [0..1]
        //    - bottomRestrictionAmount in [0..1]
        // ---------------------------------------------------------

        // Top side
        float topRestrictionAmount = 0f;
        if (useTopZone)
        {
            // leaderValue is in [leaderTopStart .. leaderTopEnd]
            // Map that to [0 .. 1]
            topRestrictionAmount = Mathf.InverseLerp(leaderTopStart, leaderTopEnd, leaderValue);
            // Clamp so we don't exceed 1
            topRestrictionAmount = Mathf.Clamp01(topRestrictionAmount);
        }

        // Bottom side
        // mirrored around .5
        float bottomRestrictionAmount = 0f;
        if (useBottomZone)
        {
            // leaderValue is in [leaderBottomEnd .. leaderBottomStart]
            // Map that to [0 .. 1] (near leaderBottomEnd => restriction ~1)
            bottomRestrictionAmount = Mathf.InverseLerp(leaderBottomStart, leaderBottomEnd, leaderValue);
            // Clamp so we don't exceed 1
            bottomRestrictionAmount = Mathf.Clamp01(bottomRestrictionAmount);
        }

        // ---------------------------------------------------------
        // 2) Build initial valid range [min..max] on the follower
        // ---------------------------------------------------------
        float finalMax = 1f;
        float finalMin = 0f;

        // Top restriction might push the max down...
        // or if "leaderTopRestrictsFollowerTop" is false, push the min up
        if (leaderTopRestrictsFollowerTop)
        {
            // At 0 restriction => max=1
            // At 1 restriction => max=followerTopAtFullRestriction
            float topRestrictedMax = Mathf.Lerp(1f, followerTopAtFullRestriction, topRestrictionAmount);
            finalMax = Mathf.Min(finalMax, topRestrictedMax);
        }
        else
        {
            // At 0 => min=0
            // At 1 => min=followerBottomAtFullRestriction
            float topRestrictedMin = Mathf.Lerp(0f, followerBottomAtFullRestriction, topRestrictionAmount);
            finalMin = Mathf.Max(finalMin, topRestrictedMin);
        }

        // Bottom restriction might push the min up...
        // or if "leaderBottomRestrictsFollowerBottom" is false, push the max down
        if (leaderBottomRestrictsFollowerBottom)
        {
            // At 0 => min=0
            // At 1 => min=followerBottomAtFullRestriction
            float bottomRestrictedMin = Mathf.Lerp(0f, followerBottomAtFullRestriction, bottomRestrictionAmount);
            finalMin = Mathf.Max(finalMin, bottomRestrictedMin);
        }
        else
        {
            // At 0 => max=1
            // At 1 => max=followerTopAtFullRestriction
            float bottomRestrictedMax = Mathf.Lerp(1f, followerTopAtFullRestriction, bottomRestrictionAmount);
            finalMax = Mathf.Min(finalMax, bottomRestrictedMax);
        }

        // ---------------------------------------------------------
        // 3) Clamp the follower's own movement [finalMin..finalMax]
        // ---------------------------------------------------------
        float origFollowerVal = (followerTarget as MovementDriverTarget)?.targetMovement ?? 0f;
        // If the min exceeds the max, Unity's Clamp returns the max, so the top limit wins.
        float clampedVal = Mathf.Clamp(origFollowerVal, finalMin, finalMax);

        // Return a new target for the follower
        var newFollowerTarget = new MovementDriverTarget(followerTarget.GetAnimatableDriver(), clampedVal);
        return newFollowerTarget;
    }

    // ---------------------------------------------------------------------
    //  POST-PROCESS EXECUTION
    // ---------------------------------------------------------------------
    public List<IMovementCurve> ExcecutePostProcess(
        List<IMovementCurve> followerCurves,
        List<IMovementCurve> leaderCurves,
        Func<IAnimatableDriver, long, IAnimatableDriverTarget> getMissingCurveTarget = null)
    {
        // Unlike the offset processor, this guard returns the curves unchanged when the processor
        // cannot run.
        if (!Executable)
        {
            Debug.LogWarning("EffectorRangeRestrictionPostProcessor not executable (missing Motor?).");
            return followerCurves;
        }

        // Reuse the helper, passing in a delegate that calls our ComputeRestrictedMovement.
        return MovementPostProcessorHelper.ExecutePostProcess(
            this,
            followerCurves,
            leaderCurves,
            (IAnimatableDriverTarget followerTarget, IAnimatableDriverTarget leaderTarget) =>
            {
                return ComputeRestrictedMovement(followerTarget, leaderTarget);
            },
            getMissingCurveTarget,
            CURVE_FIT_ERROR,
            SAMPLES_PER_SECOND
        );
    }
}
