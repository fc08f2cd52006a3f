using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// A movement of one driver along a bezier whose X is time in ms and whose Y is the normalized
/// movement. On hardware the bezier itself is sent.
/// </summary>
public class CurvedDriverMovementCurve : IMovementCurve
{
    public IAnimatableDriver animatableDriver { get; protected set; }
    public BezierCurve bezierCurve { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    public CurvedDriverMovementCurve(IAnimatableDriver animatableDriver, BezierCurve bezierCurve, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        this.bezierCurve = bezierCurve;
        this.hardwareEffectors = hardwareEffectors ?? new List<IHardwareEffector>();
    }

    /// <summary>
    /// Copies the bezier and the effector list; the driver and effectors are shared.
    /// </summary>
    public IMovementCurve Clone()
    {
        return new CurvedDriverMovementCurve(animatableDriver, bezierCurve.Clone(), new List<IHardwareEffector>(hardwareEffectors));
    }

    public long GetStartTimeInMS()
    {
        return bezierCurve.StartTime;
    }

    public long GetDurrationInMS()
    {
        return bezierCurve.EndTime - bezierCurve.StartTime;
    }

    public void TryEnqueueHardwareRequests()
    {
        EnqueueHardwareRequests(this, animatableDriver, hardwareEffectors);
    }

    /// <summary>
    /// Sends the driver's serial form of the curve to every effector that has serial hardware.
    /// </summary>
    public static void EnqueueHardwareRequests(IMovementCurve curve, IAnimatableDriver driver, List<IHardwareEffector> effectors)
    {
        foreach (IHardwareEffector effector in effectors)
        {
            if (driver == null)
            {
                Debug.LogError("Unable to convert movement curve to serial curve, No driver");
                return;
            }
            ISerialEffector serialEffector = effector.GetSerialEffector();
            if (serialEffector == null)
            {
                continue;
            }
            ISerialCurve serialCurve = driver.ConvertMovementCurveToSerialCurve(curve);
            if (serialCurve != null)
            {
                serialEffector.AddCurve(serialCurve);
            }
        }
    }

    public void EvaluateForView(long playbackTimeInMS)
    {
        ExpressForView(GetDriverTargetForPlaybackTimeInMS(playbackTimeInMS));
    }

    /// <summary>
    /// Lands exactly on the end of the curve.
    /// </summary>
    public void FinishForView()
    {
        ExpressForView(GetDriverTargetForPlaybackTimeInMS(bezierCurve.EndTime));
    }

    /// <summary>
    /// A motor's movement is also its linked joints' movement, as a joint's curve is also its
    /// motor's, so the joints follow a motor's curve alone.
    /// </summary>
    private void ExpressForView(IAnimatableDriverTarget target)
    {
        animatableDriver.ExpressTarget(target);
        if (animatableDriver.GetAnimatable() is Motor motor)
        {
            foreach (MotorJointLink link in motor.jointLinks)
            {
                IAnimatableDriver jointDriver = link.articulationJoint.GetAnimatableDriver();
                jointDriver.ExpressTarget(new MovementDriverTarget(jointDriver, (target as MovementDriverTarget).targetMovement));
            }
        }
    }

    /// <summary>
    /// The movement on the curve at the time, clamped to 0..1 as the tracks do; before and after
    /// the curve its end values hold.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        return new MovementDriverTarget(animatableDriver, EvaluateClamped(bezierCurve, playbackTimeInMS));
    }

    public static float EvaluateClamped(BezierCurve curve, long timeInMS)
    {
        return Mathf.Clamp(curve.Evaluate(timeInMS, CurveResolution.Medium), 0, 1);
    }

    /// <summary>
    /// Start exclusive, end inclusive: a curve ending exactly at startTime counts, one starting at
    /// endTime does not.
    /// </summary>
    public bool FallsInRange(long startTime, long endTime)
    {
        return bezierCurve.StartTime < endTime && bezierCurve.EndTime >= startTime;
    }

    public void Trim(long startTime, long endTime, bool offsetStartToZero)
    {
        bezierCurve = TrimBezier(bezierCurve, startTime, endTime);
        if (offsetStartToZero)
        {
            OffsetStartTimeInMS(-startTime);
        }
    }

    /// <summary>
    /// The part of the curve inside startTime..endTime, retracing its shape. A curve wholly
    /// outside the range shrinks to an instant at the range edge holding its nearest value.
    /// </summary>
    public static BezierCurve TrimBezier(BezierCurve curve, long startTime, long endTime)
    {
        if (endTime < startTime)
        {
            endTime = startTime;
        }
        if (startTime >= curve.EndTime)
        {
            return new BezierCurve(new Point(startTime, curve.End.Y), new Point(startTime, curve.End.Y));
        }
        if (endTime <= curve.StartTime)
        {
            return new BezierCurve(new Point(endTime, curve.Start.Y), new Point(endTime, curve.Start.Y));
        }

        BezierCurve trimmed = curve;
        if (startTime > trimmed.StartTime)
        {
            trimmed.Bisect(startTime, out BezierCurve before, out BezierCurve after);
            trimmed = after ?? before;
        }
        if (endTime <= trimmed.StartTime)
        {
            return new BezierCurve(new Point(trimmed.StartTime, trimmed.Start.Y), new Point(trimmed.StartTime, trimmed.Start.Y));
        }
        if (endTime < trimmed.EndTime)
        {
            trimmed.Bisect(endTime, out BezierCurve before, out BezierCurve after);
            trimmed = before;
        }
        return trimmed;
    }

    public void OffsetStartTimeInMS(long offset)
    {
        bezierCurve = (BezierCurve)bezierCurve.CloneAndOffsetByTime(offset);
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

    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        return KeyframesForBezier(parentTrack, bezierCurve);
    }

    /// <summary>
    /// A keyframe at each end of the bezier, its handles becoming their tangents.
    /// </summary>
    public static List<BotKeyframe> KeyframesForBezier(BotAnimationTrack track, BezierCurve curve)
    {
        bool unbound = track is MovementAnimationTrack && (track as MovementAnimationTrack).unbound;
        int fps = track.parentClip.FPS;
        MovementKeyframe first = new MovementKeyframe(track, curve.StartTime.MSToFrame(fps), curve.Start.Y, unbound)
        {
            HandleType = MovementKeyframe.KeyframeHandleType.Broken,
            InTangent = new Point(0, 0),
            OutTangent = curve.StartControl
        };
        MovementKeyframe last = new MovementKeyframe(track, curve.EndTime.MSToFrame(fps), curve.End.Y, unbound)
        {
            HandleType = MovementKeyframe.KeyframeHandleType.Broken,
            InTangent = curve.EndControl,
            OutTangent = new Point(0, 0)
        };
        if (first.Frame == last.Frame)
        {
            return new List<BotKeyframe> { last };
        }
        return new List<BotKeyframe> { first, last };
    }
}
