using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// Switches an on/off driver to a state at one instant; the state then holds.
/// </summary>
public class OnOffEffectorMovementCurve : IMovementCurve
{
    public IAnimatableDriver animatableDriver { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    public bool on;
    public long timeInMs;

    public OnOffEffectorMovementCurve(IAnimatableDriver animatableDriver, bool on, long timeInMs, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        this.on = on;
        this.timeInMs = timeInMs;
        this.hardwareEffectors = hardwareEffectors ?? new List<IHardwareEffector>();
    }

    public IMovementCurve Clone()
    {
        return new OnOffEffectorMovementCurve(animatableDriver, on, timeInMs, new List<IHardwareEffector>(hardwareEffectors));
    }

    public void TryEnqueueHardwareRequests()
    {
        CurvedDriverMovementCurve.EnqueueHardwareRequests(this, animatableDriver, hardwareEffectors);
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    /// <summary>
    /// Before its time the switch has not happened, so nothing is expressed.
    /// </summary>
    public void EvaluateForView(long playbackTimeInMS)
    {
        if (timeInMs <= playbackTimeInMS)
        {
            animatableDriver.ExpressTarget(new OnOffDriverTarget(animatableDriver, on));
        }
    }

    public void FinishForView()
    {
        animatableDriver.ExpressTarget(new OnOffDriverTarget(animatableDriver, on));
    }

    /// <summary>
    /// Half-open range [startTime, endTime).
    /// </summary>
    public bool FallsInRange(long startTime, long endTime)
    {
        return timeInMs >= startTime && timeInMs < endTime;
    }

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
    /// A switch before the range takes effect at its start, since its state still holds there.
    /// </summary>
    public void Trim(long startTime, long endTime, bool offsetStartToZero)
    {
        if (timeInMs < startTime)
        {
            timeInMs = startTime;
        }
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

    /// <summary>
    /// The state from the switch time on; null before it.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        if (playbackTimeInMS >= timeInMs)
        {
            return new OnOffDriverTarget(animatableDriver, on);
        }
        return null;
    }

    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        return new List<BotKeyframe> { new OnOffKeyframe(parentTrack, AnimationTimeUtils.MSToFrame(timeInMs, parentTrack.parentClip.FPS), on) };
    }
}
