/*
 * Timed movement curve contract with start time and duration in milliseconds. It supports view
 * evaluation and finishing, target lookup at a playback time, range checks, trimming and
 * offsetting, and queueing hardware requests. It also gives its driver and hardware effectors,
 * converts into keyframes for a track, and clones itself.
 */
using CalveVan;
using JalveVio.Bottango.Articulation;
using System.Collections.Generic;
using UnityEngine;

public interface IMovementCurve
{
    long GetStartTimeInMS();
    long GetDurrationInMS();
    void TryEnqueueHardwareRequests();
    void EvaluateForView(long playbackTimeInMS);

    /// <summary>
    /// The driver target that corresponds to the playback position
    /// </summary>
    IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS);
    void FinishForView();
    bool FallsInRange(long startTime, long endTime);
    void Trim(long startTime, long endTime, bool offsetStartToZero);
    void OffsetStartTimeInMS(long offset);
    IAnimatableDriver GetAnimatableDriver();
    bool HasHardwareEffectors();
    List<IHardwareEffector> GetHardwareEffectors();

    List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack);
    IMovementCurve Clone();
}
