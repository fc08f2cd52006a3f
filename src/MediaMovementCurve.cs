/*
 * A movement curve that plays a span of a media animation track at a start time and duration on
 * the timeline. workAreaOffset is added to playback time before the track is queried, which keeps
 * the track aligned after Trim moves the curve's start toward zero. EvaluateForView expresses the
 * track's target at that time on the driver of the track's animatable. TryEnqueueHardwareRequests
 * converts the whole curve through the track's driver and queues the result on each effector's
 * serial effector. ConvertToKeyframes turns the curve back into a single media keyframe.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class MediaMovementCurve : IMovementCurve
{
    public MediaAnimationTrack mediaAnimationTrack { get; private set; }
    private List<IHardwareEffector> hardwareEffectors;//provided to the curve by the driver
    public long startTimeInMS { get; private set; }
    public long durationInMS { get; private set; }

    public long? serialOffset = null;
    /// <summary>
    /// Set by Trim only when the start is moved to zero, and copied by Clone.
    /// </summary>
    private long workAreaOffset = 0;

    public MediaMovementCurve(MediaAnimationTrack mediaAnimationTrack, long startTime, long duration, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.mediaAnimationTrack = mediaAnimationTrack;
        this.startTimeInMS = startTime;
        this.durationInMS = duration;

        // A null list is replaced with an empty one, so the effector loops and
        // HasHardwareEffectors never meet null.
        if (hardwareEffectors == null)
        {
            this.hardwareEffectors = new List<IHardwareEffector>();
        }
        else
        {
            this.hardwareEffectors = hardwareEffectors;
        }
    }

    public IMovementCurve Clone()
    {
        List<IHardwareEffector> newHardwareEffectors = null;

        // The effector list is copied so that clones do not share it. Start, duration and
        // workAreaOffset are copied, but serialOffset is not.
        if(hardwareEffectors != null)
        {
            newHardwareEffectors = new List<IHardwareEffector>();
            newHardwareEffectors.AddRange(hardwareEffectors);
        }

        MediaMovementCurve newCurve = new MediaMovementCurve(mediaAnimationTrack, startTimeInMS, durationInMS, newHardwareEffectors);
        newCurve.workAreaOffset = workAreaOffset;
        return newCurve;
    }

    public void EvaluateForView(long playbackTimeInMS)
    {
        //don't evaluate if before start
        if (playbackTimeInMS < GetStartTimeInMS())
        {
            return;
        }

        long adjustedTime = playbackTimeInMS + workAreaOffset;
        IAnimatableDriverTarget driverTarget = mediaAnimationTrack.GetDriverTarget(adjustedTime);

        if (driverTarget != null)
        {
            mediaAnimationTrack.animatable.GetAnimatableDriver().ExpressTarget(driverTarget);
        }
    }

    public long GetStartTimeInMS()
    {
        return startTimeInMS;
    }

    public void OffsetStartTimeInMS(long offset)
    {
        this.startTimeInMS += offset;
    }

    public long GetDurrationInMS()
    {
        return durationInMS;
    }

    public void TryEnqueueHardwareRequests()
    {
        // The driver check sits inside the loop, so with no effectors nothing is logged. The curve
        // is converted again for each effector that has a serial effector.
        foreach(var effector in this.hardwareEffectors)
        {
            if(mediaAnimationTrack.GetAnimatableDriver() == null)
            {
                Debug.LogError("Unable to convert audio curve to impule curve, No driver");
                return;
            }

            if (effector.GetSerialEffector() != null)
            {
                effector.GetSerialEffector().AddCurve(mediaAnimationTrack.GetAnimatableDriver().ConvertMovementCurveToSerialCurve(this));
            }
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return this.hardwareEffectors;
    }

    /// <summary>
    /// Overlap test: a curve that starts exactly at endTime is excluded, while one that ends
    /// exactly at startTime is included.
    /// </summary>
    public bool FallsInRange(long startTime, long endTime)
    {
        if (startTimeInMS >= endTime)
        {
            return false;
        }

        if (startTimeInMS + this.durationInMS < startTime)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Example: a curve starting at 1500 and lasting 2000, trimmed to 1000 to 3000 with
    /// offsetStartToZero, gets a work-area offset of 1000 and a start of 500. Its shifted end of
    /// 2500 passes the limit of 2000, so the duration becomes 1500.
    /// </summary>
    public void Trim(long trimStartTime, long trimEndTime, bool offsetStartToZero)
    {
        if (offsetStartToZero)
        {
            workAreaOffset = trimStartTime;
        }

        long oldEndTime = startTimeInMS + durationInMS;
        long newMaxEndTime = trimEndTime - trimStartTime;

        if (offsetStartToZero)
        {
            startTimeInMS -= trimStartTime;

            if(startTimeInMS < 0)
            {
                startTimeInMS = 0;
            }

            oldEndTime -= trimStartTime;
        }

        long endLimit = offsetStartToZero ? newMaxEndTime : trimEndTime;
        if (oldEndTime > endLimit)
        {
            durationInMS = endLimit - startTimeInMS;
        }

        // In both modes the duration is capped at the length of the trim window.
        if(durationInMS > newMaxEndTime)
        {
            durationInMS = newMaxEndTime;
        }
    }

    public void FinishForView()
    {
        //no trimming in media
        return;
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return mediaAnimationTrack.animatable.GetAnimatableDriver();
    }

    public bool HasHardwareEffectors()
    {
        return this.hardwareEffectors.Count > 0;
    }

    /// <summary>
    /// Applies the same work-area shift as EvaluateForView, but without its start-time check.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        long adjustedTime = playbackTimeInMS + workAreaOffset;

        return this.mediaAnimationTrack.GetDriverTarget(adjustedTime);
    }

    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        List<BotKeyframe> keyframes = new List<BotKeyframe>();

        // The start is converted to a frame at the clip's FPS, while the duration is passed on in
        // milliseconds.
        MediaKeyframe newKeyframe = new MediaKeyframe(parentTrack, AnimationTimeUtils.MSToFrame(startTimeInMS, parentTrack.parentClip.FPS), durationInMS);

        keyframes.Add(newKeyframe);

        return keyframes;
    }
}
