/*
 * Represents a trigger as a zero-length movement curve at a single time in milliseconds. It fires
 * a trigger target on its driver once during view playback and sends a converted serial curve to
 * each attached hardware effector that has one. EvaluateForView and FinishForView share the
 * expressed flag, so whichever reaches the trigger first expresses it and the other does nothing;
 * no shown code clears the flag.
 */
using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class TriggerEffectorMovementCurve : IMovementCurve
{
    public IAnimatableDriver animatableDriver { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    public long timeInMs;
    bool expressed = false;

    /// <summary>
    /// A null effector list becomes an empty one, so hardwareEffectors is not null after
    /// construction.
    /// </summary>
    public TriggerEffectorMovementCurve(IAnimatableDriver animatableDriver, long timeInMs, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        this.timeInMs = timeInMs;

        if (hardwareEffectors == null)
        {
            this.hardwareEffectors = new List<IHardwareEffector>();
        }
        else
        {
            this.hardwareEffectors = hardwareEffectors;
        }
    }

    /// <summary>
    /// The clone gets a new list holding the same effector objects and the same driver. It starts
    /// with expressed false, whatever this curve's state is.
    /// </summary>
    public IMovementCurve Clone()
    {
        List<IHardwareEffector> newHardwareEffectors = null;

        if (hardwareEffectors != null)
        {
            newHardwareEffectors = new List<IHardwareEffector>();
            newHardwareEffectors.AddRange(hardwareEffectors);
        }

        return new TriggerEffectorMovementCurve(animatableDriver, timeInMs, newHardwareEffectors);
    }

    public void TryEnqueueHardwareRequests()
    {
        foreach (var effector in hardwareEffectors)
        {
            // The driver check sits inside the loop, so nothing is logged when there are no
            // effectors. With a missing driver, it stops at the first effector.
            if (animatableDriver == null)
            {
                Debug.LogError("Unable to convert trigger curve to serial curve, No driver");
                return;
            }
            var serialEffector = effector.GetSerialEffector();
            // Effectors without a serial counterpart are skipped.
            if (serialEffector != null)
            {
                serialEffector.AddCurve(animatableDriver.ConvertMovementCurveToSerialCurve(this));
            }
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    public void EvaluateForView(long playbackTimeInMS)
    {
        // Fires the first time playback reaches or passes timeInMs, even if playback jumped past
        // it.
        if (timeInMs <= playbackTimeInMS && !expressed)
        {
            animatableDriver.ExpressTarget(new TriggerDriverTarget(animatableDriver));
            expressed = true;
        }
    }

    /// <summary>
    /// A trigger that playback never reached still fires when the view finishes.
    /// </summary>
    public void FinishForView()
    {
        if (!expressed)
        {
            animatableDriver.ExpressTarget(new TriggerDriverTarget(animatableDriver));
            expressed = true;
        }
    }

    /// <summary>
    /// The range is half-open: with start 100 and end 200, a trigger at 100 falls in but one at 200
    /// does not.
    /// </summary>
    public bool FallsInRange(long startTime, long endTime)
    {
        if (timeInMs >= endTime)
        {
            return false;
        }

        if (timeInMs < startTime)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A trigger is a single instant, so its duration is 0.
    /// </summary>
    public long GetDurrationInMS()
    {
        return 0;
    }

    public long GetStartTimeInMS()
    {
        return timeInMs;
    }

    public void OffsetStartTimeInMS(long offset)
    {
        timeInMs += offset;
    }

    /// <summary>
    /// Only shifts the time back by startTime when asked; endTime is unused.
    /// </summary>
    public void Trim(long startTime, long endTime, bool offsetStartToZero)
    {
        if (offsetStartToZero)
        {
            timeInMs -= startTime;
        }
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public bool HasHardwareEffectors()
    {
        return hardwareEffectors.Count > 0;
    }

    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        // Both times are compared as floats within Unity's tolerance, so a target is returned only
        // when the playback time matches the trigger time, not after it.
        if (Mathf.Approximately(timeInMs, playbackTimeInMS))
        {
            return new TriggerDriverTarget(animatableDriver);
        }
        return null;
    }

    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        // Converts the millisecond time to a frame at the clip's frame rate and yields one trigger
        // keyframe.
        return new List<BotKeyframe> { new TriggerKeyframe(parentTrack, AnimationTimeUtils.MSToFrame(timeInMs, parentTrack.parentClip.FPS)) };
    }
}
