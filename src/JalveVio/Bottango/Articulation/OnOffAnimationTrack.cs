/*
 * Describes an on/off event track. Playback, keyframe editing and export all read one rule: the
 * state of the latest keyframe at or before a time applies. GetDriverTarget answers a playback
 * time with that state, or with the driver's home target when there is no such keyframe.
 * SetKeyframeOrGetAnInsert either overwrites the state of a keyframe already on a frame or inserts
 * one through GetInsertedKeyframe. GetAllCurves turns each keyframe into switch curves for the
 * driver. CreateClone copies the track and its keyframes onto another clip.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Track of an on/off event: each keyframe holds its state until the next one; before the
    /// first keyframe the event is at home.
    /// </summary>
    [Serializable]
    public class OnOffAnimationTrack : BotAnimationTrack
    {
        /// <summary>
        /// Constructor required by JSON builder
        /// </summary>
        public OnOffAnimationTrack() { }

        public OnOffAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip) { }

        public override IAnimatableDriverTarget GetDriverTarget(long playTimeInMS)
        {
            // The driver may be null. That only matters on the home path below, where it yields
            // null instead of a target.
            IAnimatableDriver driver = GetAnimatableDriver();
            // Times past the clip's end are looked up at its end. For example, 12000 ms on a 10000
            // ms clip reads the keyframe found for 10000 ms, so the last state holds.
            if (playTimeInMS > parentClip.DurationInMS)
            {
                playTimeInMS = parentClip.DurationInMS;
            }
            OnOffKeyframe keyframe = GetKeyframeOrEarlier(playTimeInMS) as OnOffKeyframe;
            // This is also null when the keyframe found is not an OnOffKeyframe, because the cast
            // above uses as.
            if (keyframe == null)
            {
                return driver?.GetHomeTarget();
            }
            return new OnOffDriverTarget(driver, keyframe.On);
        }

        /// <summary>
        /// An existing keyframe takes the new state; otherwise a keyframe is added.
        /// </summary>
        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
        {
            // A target of any other type changes nothing and reports no insert.
            OnOffDriverTarget onOffTarget = driverTarget as OnOffDriverTarget;
            if (onOffTarget == null)
            {
                return new List<KeyframeInsertResult>();
            }
            OnOffKeyframe existing = GetKeyframeFromFrame(frame) as OnOffKeyframe;
            // An existing keyframe is changed in place and the method returns an empty list.
            // Callers only learn of keyframes that are new. The On setter marks the track's cache
            // dirty.
            if (existing != null)
            {
                existing.On = onOffTarget.on;
                return new List<KeyframeInsertResult>();
            }
            BotKeyframe inserted = GetInsertedKeyframe(driverTarget, frame);
            AddKeyframes(new List<BotKeyframe>() { inserted });
            // The two nulls leave the result's other parts empty. The single entry is the keyframe
            // just added.
            return new List<KeyframeInsertResult>() { new KeyframeInsertResult(inserted, null, null) };
        }

        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            // The new keyframe takes its state from the target's on field and belongs to this
            // track.
            return new OnOffKeyframe(this, frame, (driverTarget as OnOffDriverTarget).on);
        }

        /// <summary>
        /// One switch per keyframe, at its time.
        /// </summary>
        public override List<IMovementCurve> GetAllCurves(CancellationToken cancellationToken, Action onProgress)
        {
            List<IMovementCurve> curves = new List<IMovementCurve>();
            IAnimatableDriver driver = GetAnimatableDriver();
            foreach (BotKeyframe keyframe in GetAllKeyframes())
            {
                if (driver != null)
                {
                    // The keyframe's frame becomes milliseconds at the clip's FPS. The driver then
                    // expands this one reference curve into the curves it needs.
                    IMovementCurve curve = new OnOffEffectorMovementCurve(driver, (keyframe as OnOffKeyframe).On, keyframe.Frame.FrameToMS(parentClip.FPS), null);
                    curves.AddRange(driver.GetAllMovementCurvesForReferenceMovementCurve(curve, true));
                }
                // Progress is reported once per keyframe even when there is no driver, so the
                // count of calls matches the count of keyframes. Cancellation is checked after the
                // report and returns the curves built so far.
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
            OnOffAnimationTrack clonedTrack = new OnOffAnimationTrack(animatable, parentClip);
            // The new track's lookup is rebuilt before any keyframes are added to it.
            clonedTrack.RebuildKeyframeLookup(false);
            List<BotKeyframe> clonedKeyframes = new List<BotKeyframe>();
            foreach (BotKeyframe keyframe in GetAllKeyframes())
            {
                // Each keyframe is cloned onto the new track, so the clones refer to it and not to
                // this one.
                clonedKeyframes.Add(keyframe.CreateClone(clonedTrack));
            }
            clonedTrack.AddKeyframes(clonedKeyframes);
            return clonedTrack;
        }

        /// <summary>
        /// Returning false keeps on/off tracks out of graph editing.
        /// </summary>
        public override bool IsGraphable()
        {
            return false;
        }
    }
}
