using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using CalveVan;
using JalveVio.Bottango.Articulation;

/// <summary>
/// A track for an animatable with several movement dimensions (pose mixer weights, blend
/// coordinates, colour channels). It holds no keyframes itself: each dimension is an internal
/// movement track, and targets and curves are assembled across them.
/// </summary>
[Serializable]
public class DimensionalAnimationTrack : BotAnimationTrack
{
    [JsonProperty]
    public List<MovementAnimationTrack> internalTracks = new List<MovementAnimationTrack>();

    [JsonProperty]
    public bool unbound;

    /// <summary>
    /// Constructor required by JSON builder
    /// </summary>
    public DimensionalAnimationTrack() { }

    public DimensionalAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip, int dimensions, bool unbound) : base(animatable, parentClip)
    {
        this.unbound = unbound;
        for (int i = 0; i < dimensions; i++)
        {
            AddNewDimensionalTrack();
        }
        // Built now, so a later lazy build (on saving or trimming) can't rebuild the dimensions
        // from their unsaved key lists.
        RebuildKeyframeLookup(false);
    }

    /// <summary>
    /// Makes sure each internal track points at this track, its clip and animatable, which may be
    /// missing after loading or after the clip changed.
    /// </summary>
    private void BindInternalTracks()
    {
        foreach (MovementAnimationTrack track in internalTracks)
        {
            track.parentDimensionalTrack = this;
            track.parentClip = parentClip;
            track.animatable = animatable;
        }
    }

    /// <summary>
    /// Appends an empty dimension and returns its track.
    /// </summary>
    public MovementAnimationTrack AddNewDimensionalTrack()
    {
        MovementAnimationTrack track = new MovementAnimationTrack(animatable, parentClip, unbound);
        track.parentDimensionalTrack = this;
        track.RebuildKeyframeLookup(false);
        internalTracks.Add(track);
        SetCacheDirty();
        return track;
    }

    /// <summary>
    /// Removes the dimension at index and returns its track, so it can be inserted again on undo.
    /// </summary>
    public MovementAnimationTrack DeleteDimensionTrack(int index)
    {
        if (index < 0 || index >= internalTracks.Count)
        {
            return null;
        }
        MovementAnimationTrack track = internalTracks[index];
        internalTracks.RemoveAt(index);
        SetCacheDirty();
        return track;
    }

    public void InsertDimensionTrack(MovementAnimationTrack track, int index)
    {
        if (track == null || internalTracks.Contains(track))
        {
            return;
        }
        index = Math.Max(0, Math.Min(index, internalTracks.Count));
        internalTracks.Insert(index, track);
        BindInternalTracks();
        SetCacheDirty();
    }

    /// <summary>
    /// Moves the dimension at oldIndex to newIndex, the others keeping their order (as the
    /// animatable's own list was reordered).
    /// </summary>
    public void SwapInternalTrackIndex(int oldIndex, int newIndex)
    {
        if (oldIndex < 0 || oldIndex >= internalTracks.Count || oldIndex == newIndex)
        {
            return;
        }
        MovementAnimationTrack track = internalTracks[oldIndex];
        internalTracks.RemoveAt(oldIndex);
        internalTracks.Insert(Math.Max(0, Math.Min(newIndex, internalTracks.Count)), track);
        SetCacheDirty();
    }

    public int? GetIndexForInternalTrack(MovementAnimationTrack track)
    {
        int index = internalTracks.IndexOf(track);
        return index < 0 ? (int?)null : index;
    }

    public MovementAnimationTrack GetInternalTrackFromIndex(int index)
    {
        if (index < 0 || index >= internalTracks.Count)
        {
            return null;
        }
        return internalTracks[index];
    }

    /// <summary>
    /// The home of one dimension: that dimension of the driver's home target.
    /// </summary>
    public IAnimatableDriverTarget GetHomeTargetForSubtrack(MovementAnimationTrack track)
    {
        IAnimatableDriver driver = GetAnimatableDriver();
        DimensionalMovementDriverTarget home = driver?.GetHomeTarget() as DimensionalMovementDriverTarget;
        int index = internalTracks.IndexOf(track);
        if (home != null && index >= 0 && index < home.targetMovements.Count)
        {
            return home.targetMovements[index];
        }
        return new MovementDriverTarget(driver, 0);
    }

    public override IAnimatableDriverTarget GetDriverTarget(long playTimeInMS)
    {
        List<MovementDriverTarget> movements = new List<MovementDriverTarget>();
        foreach (MovementAnimationTrack track in internalTracks)
        {
            movements.Add(track.GetDriverTarget(playTimeInMS) as MovementDriverTarget);
        }
        return new DimensionalMovementDriverTarget(GetAnimatableDriver(), movements);
    }

    /// <summary>
    /// Each dimension takes its own part of a dimensional target; a soloed index keys only that
    /// dimension.
    /// </summary>
    public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
    {
        List<KeyframeInsertResult> results = new List<KeyframeInsertResult>();
        DimensionalMovementDriverTarget dimensionalTarget = driverTarget as DimensionalMovementDriverTarget;
        if (dimensionalTarget == null)
        {
            return results;
        }
        for (int i = 0; i < internalTracks.Count && i < dimensionalTarget.targetMovements.Count; i++)
        {
            results.AddRange(internalTracks[i].SetKeyframeOrGetAnInsert(dimensionalTarget.targetMovements[i], frame, soloedDimensionalIndex));
        }
        return results;
    }

    public override List<BotKeyframe> GetAllKeyframes()
    {
        List<BotKeyframe> results = new List<BotKeyframe>();
        foreach (MovementAnimationTrack track in internalTracks)
        {
            results.AddRange(track.GetAllKeyframes());
        }
        return results;
    }

    /// <summary>
    /// The keyframes the dimensions hold at frame, one for each keyed dimension.
    /// </summary>
    public List<BotKeyframe> GetKeyframesFromFrame(int frame)
    {
        List<BotKeyframe> results = new List<BotKeyframe>();
        foreach (MovementAnimationTrack track in internalTracks)
        {
            BotKeyframe keyframe = track.GetKeyframeFromFrame(frame);
            if (keyframe != null)
            {
                results.Add(keyframe);
            }
        }
        return results;
    }

    public override int GetKeyframeCount()
    {
        int count = 0;
        foreach (MovementAnimationTrack track in internalTracks)
        {
            count += track.GetKeyframeCount();
        }
        return count;
    }

    public override void PrepareForSerialization()
    {
        base.PrepareForSerialization();
        foreach (MovementAnimationTrack track in internalTracks)
        {
            track.PrepareForSerialization();
        }
    }

    public override bool Sanitize()
    {
        BindInternalTracks();
        bool removed = base.Sanitize();
        foreach (MovementAnimationTrack track in internalTracks)
        {
            removed |= track.Sanitize();
        }
        return removed;
    }

    public override void RebuildKeyframeLookup(bool saveCurrentLookupState)
    {
        BindInternalTracks();
        base.RebuildKeyframeLookup(saveCurrentLookupState);
        foreach (MovementAnimationTrack track in internalTracks)
        {
            track.RebuildKeyframeLookup(saveCurrentLookupState);
        }
    }

    public override List<BotKeyframe> TrimKeyframesAfterFrame(int lastValidFrame)
    {
        List<BotKeyframe> removed = base.TrimKeyframesAfterFrame(lastValidFrame);
        foreach (MovementAnimationTrack track in internalTracks)
        {
            removed.AddRange(track.TrimKeyframesAfterFrame(lastValidFrame));
        }
        return removed;
    }

    public override void SetUngraphable()
    {
        base.SetUngraphable();
        foreach (MovementAnimationTrack track in internalTracks)
        {
            track.SetUngraphable();
        }
    }

    /// <summary>
    /// One curve per span between consecutive keyed frames of any dimension, holding each
    /// dimension's bezier over that span, expanded by the driver into the curves it affects.
    /// </summary>
    public override List<IMovementCurve> GetAllCurves(CancellationToken cancellationToken, Action onProgress)
    {
        List<IMovementCurve> curves = new List<IMovementCurve>();
        SortedSet<int> frames = new SortedSet<int>();
        foreach (BotKeyframe keyframe in GetAllKeyframes())
        {
            frames.Add(keyframe.Frame);
        }

        IAnimatableDriver driver = GetAnimatableDriver();
        int? previousFrame = null;
        foreach (int frame in frames)
        {
            if (previousFrame != null && driver != null)
            {
                long start = ((int)previousFrame).FrameToMS(parentClip.FPS);
                long end = frame.FrameToMS(parentClip.FPS);
                List<BezierCurve> bezierCurves = new List<BezierCurve>();
                foreach (MovementAnimationTrack track in internalTracks)
                {
                    bezierCurves.Add(track.GetBezierCurveForPlaytime(start, end));
                }
                IMovementCurve curve = new DimensionalCurvedDriverMovementCurve(driver, bezierCurves);
                curves.AddRange(driver.GetAllMovementCurvesForReferenceMovementCurve(curve, true));
            }
            previousFrame = frame;

            // Progress is reported per keyed frame, since the caller counts keyframes.
            onProgress?.Invoke();
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }
        }
        return curves;
    }

    public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
    {
        DimensionalAnimationTrack clonedTrack = new DimensionalAnimationTrack(animatable, parentClip, 0, unbound);
        clonedTrack.RebuildKeyframeLookup(false);
        foreach (MovementAnimationTrack track in internalTracks)
        {
            MovementAnimationTrack clonedInternal = track.CreateClone(parentClip) as MovementAnimationTrack;
            clonedInternal.parentDimensionalTrack = clonedTrack;
            clonedTrack.internalTracks.Add(clonedInternal);
        }
        return clonedTrack;
    }
}
