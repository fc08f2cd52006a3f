using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// A curve reshaped by a post-processor, kept with the curve it came from. The view and the
/// hardware follow the post-processed curve; copies for other drivers and keyframes are made from
/// the original.
/// </summary>
public class PostProcessedMovementCurve : IMovementCurve
{
    public IMovementCurve originalCurve { get; private set; }
    public IMovementCurve postProcessedCurve { get; private set; }

    public PostProcessedMovementCurve(IMovementCurve originalCurve, IMovementCurve postProcessedCurve)
    {
        this.originalCurve = originalCurve;
        this.postProcessedCurve = postProcessedCurve;
    }

    public IMovementCurve Clone()
    {
        return new PostProcessedMovementCurve(originalCurve.Clone(), postProcessedCurve.Clone());
    }

    public long GetStartTimeInMS()
    {
        return postProcessedCurve.GetStartTimeInMS();
    }

    public long GetDurrationInMS()
    {
        return postProcessedCurve.GetDurrationInMS();
    }

    /// <summary>
    /// The driver is handed this wrapper and picks the post-processed curve for the hardware.
    /// </summary>
    public void TryEnqueueHardwareRequests()
    {
        CurvedDriverMovementCurve.EnqueueHardwareRequests(this, GetAnimatableDriver(), GetHardwareEffectors());
    }

    public void EvaluateForView(long playbackTimeInMS)
    {
        postProcessedCurve.EvaluateForView(playbackTimeInMS);
    }

    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        return postProcessedCurve.GetDriverTargetForPlaybackTimeInMS(playbackTimeInMS);
    }

    public void FinishForView()
    {
        postProcessedCurve.FinishForView();
    }

    public bool FallsInRange(long startTime, long endTime)
    {
        return postProcessedCurve.FallsInRange(startTime, endTime);
    }

    public void Trim(long startTime, long endTime, bool offsetStartToZero)
    {
        originalCurve.Trim(startTime, endTime, offsetStartToZero);
        postProcessedCurve.Trim(startTime, endTime, offsetStartToZero);
    }

    public void OffsetStartTimeInMS(long offset)
    {
        originalCurve.OffsetStartTimeInMS(offset);
        postProcessedCurve.OffsetStartTimeInMS(offset);
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return originalCurve.GetAnimatableDriver();
    }

    public bool HasHardwareEffectors()
    {
        return originalCurve.HasHardwareEffectors();
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return originalCurve.GetHardwareEffectors();
    }

    public List<BotKeyframe> ConvertToKeyframes(BotAnimationTrack parentTrack)
    {
        return originalCurve.ConvertToKeyframes(parentTrack);
    }
}
