/*
 * Holds one bezier per dimension of a driver and treats them as a single movement. Start and end
 * are the earliest start and the latest end across all curves, or 0 when there are none.
 * Evaluating builds one clamped movement target per curve in list order and wraps them in a
 * dimensional target for the driver to express. Trimming, offsetting and keyframe conversion apply
 * to every curve, and the per-bezier work and hardware requests go through static helpers of
 * CurvedDriverMovementCurve.
 */
using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// A movement of a driver with several dimensions (pose weights, blend coordinates, colour
/// channels): one bezier per dimension over the same span of time.
/// </summary>
public class DimensionalCurvedDriverMovementCurve : IMovementCurve
{
    public IAnimatableDriver animatableDriver { get; protected set; }
    public List<BezierCurve> bezierCurves { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    public DimensionalCurvedDriverMovementCurve(IAnimatableDriver animatableDriver, List<BezierCurve> bezierCurves, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        // Null lists become empty ones, so the loops and HasHardwareEffectors never meet null.
        this.bezierCurves = bezierCurves ?? new List<BezierCurve>();
        this.hardwareEffectors = hardwareEffectors ?? new List<IHardwareEffector>();
    }

    public IMovementCurve Clone()
    {
        List<BezierCurve> curves = new List<BezierCurve>();
        foreach (BezierCurve curve in bezierCurves)
        {
            // Each curve goes through its own Clone, and the effectors go into a new list holding
            // the same effectors; the driver is shared.
            curves.Add(curve.Clone());
        }
        return new DimensionalCurvedDriverMovementCurve(animatableDriver, curves, new List<IHardwareEffector>(hardwareEffectors));
    }

    public long GetStartTimeInMS()
    {
        // Starting at long.MaxValue lets the first curve's start always win the Min.
        long start = long.MaxValue;
        foreach (BezierCurve curve in bezierCurves)
        {
            start = System.Math.Min(start, curve.StartTime);
        }
        // With no curves the loop leaves long.MaxValue, so 0 is returned instead.
        return bezierCurves.Count > 0 ? start : 0;
    }

    private long GetEndTimeInMS()
    {
        long end = long.MinValue;
        foreach (BezierCurve curve in bezierCurves)
        {
            end = System.Math.Max(end, curve.EndTime);
        }
        return bezierCurves.Count > 0 ? end : 0;
    }

    public long GetDurrationInMS()
    {
        // Example: curves spanning 100–600 and 200–900 give 900 − 100 = 800.
        return GetEndTimeInMS() - GetStartTimeInMS();
    }

    public void TryEnqueueHardwareRequests()
    {
        CurvedDriverMovementCurve.EnqueueHardwareRequests(this, animatableDriver, hardwareEffectors);
    }

    public void EvaluateForView(long playbackTimeInMS)
    {
        animatableDriver.ExpressTarget(GetDriverTargetForPlaybackTimeInMS(playbackTimeInMS));
    }

    public void FinishForView()
    {
        // Evaluates at the latest end, so every dimension shows its last value.
        animatableDriver.ExpressTarget(GetDriverTargetForPlaybackTimeInMS(GetEndTimeInMS()));
    }

    /// <summary>
    /// One movement per dimension, each clamped to 0..1.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        List<MovementDriverTarget> movements = new List<MovementDriverTarget>();
        foreach (BezierCurve curve in bezierCurves)
        {
            // Each movement keeps its curve's index, which is its dimension.
            movements.Add(new MovementDriverTarget(animatableDriver, CurvedDriverMovementCurve.EvaluateClamped(curve, playbackTimeInMS)));
        }
        return new DimensionalMovementDriverTarget(animatableDriver, movements);
    }

    public bool FallsInRange(long startTime, long endTime)
    {
        // Overlap test excluding a movement that starts exactly at endTime but including one that
        // ends exactly at startTime. Example: a 100–600 movement falls in 600–1000 because 600 >=
        // 600, but not in 0–100 because 100 < 100 is false.
        return GetStartTimeInMS() < endTime && GetEndTimeInMS() >= startTime;
    }

    public void Trim(long startTime, long endTime, bool offsetStartToZero)
    {
        for (int i = 0; i < bezierCurves.Count; i++)
        {
            bezierCurves[i] = CurvedDriverMovementCurve.TrimBezier(bezierCurves[i], startTime, endTime);
        }
        if (offsetStartToZero)
        {
            // Shifts every curve back by startTime, so a point at startTime lands at 0.
            OffsetStartTimeInMS(-startTime);
        }
    }

    public void OffsetStartTimeInMS(long offset)
    {
        List<BezierCurve> curves = new List<BezierCurve>();
        foreach (BezierCurve curve in bezierCurves)
        {
            curves.Add((BezierCurve)curve.CloneAndOffsetByTime(offset));
        }
        // The whole list is replaced rather than edited in place.
        bezierCurves = curves;
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public bool HasHardwareEffectors()
    {
        return hardwareEffectors.Count > 0;
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    /// <summary>
    /// Keyframes go to the dimension tracks of a dimensional track, one dimension per bezier.
    /// </summary>
    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        List<BotKeyframe> keyframes = new List<BotKeyframe>();
        DimensionalAnimationTrack dimensionalTrack = parentTrack as DimensionalAnimationTrack;
        for (int i = 0; i < bezierCurves.Count; i++)
        {
            // A parent track that is not dimensional takes the keyframes of every curve; a
            // dimension index with no internal track is skipped.
            BotAnimationTrack track = dimensionalTrack != null ? dimensionalTrack.GetInternalTrackFromIndex(i) : parentTrack;
            if (track != null)
            {
                keyframes.AddRange(CurvedDriverMovementCurve.KeyframesForBezier(track, bezierCurves[i]));
            }
        }
        return keyframes;
    }
}
