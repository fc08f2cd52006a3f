/*
 * Describes a trigger event track, where each keyframe stands for one firing at its own frame and
 * holds no state. GetDriverTarget returns a trigger target only at a keyframe's exact play time
 * and null everywhere else. SetKeyframeOrGetAnInsert adds a keyframe only where none exists.
 * GetAllCurves turns every keyframe into driver curves at its time, with progress reporting and
 * cancellation. CreateClone copies the track and its keyframes onto another clip.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Track of a trigger event: each keyframe fires the trigger once, at its frame.
    /// </summary>
    [Serializable]
    public class TriggerAnimationTrack : BotAnimationTrack
    {
        /// <summary>
        /// Constructor required by JSON builder
        /// </summary>
        public TriggerAnimationTrack() { }

        public TriggerAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip) { }

        /// <summary>
        /// A trigger target only on a keyframe's own frame; elsewhere there is nothing to express.
        /// </summary>
        public override IAnimatableDriverTarget GetDriverTarget(long playTimeInMS)
        {
            // The match must be exact. A time one millisecond off a keyframe gets null, so nothing
            // fires between keyframes.
            if (GetKeyframeFromExactPlaytime(playTimeInMS) != null)
            {
                return new TriggerDriverTarget(GetAnimatableDriver());
            }
            return null;
        }

        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
        {
            // A trigger keyframe carries no data, so a keyframe already on the frame is left
            // alone. Targets of other types are ignored as well. Both cases return an empty list.
            if (!(driverTarget is TriggerDriverTarget) || GetKeyframeFromFrame(frame) != null)
            {
                return new List<KeyframeInsertResult>();
            }
            BotKeyframe inserted = GetInsertedKeyframe(driverTarget, frame);
            AddKeyframes(new List<BotKeyframe>() { inserted });
            return new List<KeyframeInsertResult>() { new KeyframeInsertResult(inserted, null, null) };
        }

        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            // The target is not read here, because a trigger keyframe stores only its frame.
            return new TriggerKeyframe(this, frame);
        }

        public override List<IMovementCurve> GetAllCurves(CancellationToken cancellationToken, Action onProgress)
        {
            List<IMovementCurve> curves = new List<IMovementCurve>();
            IAnimatableDriver driver = GetAnimatableDriver();
            foreach (BotKeyframe keyframe in GetAllKeyframes())
            {
                if (driver != null)
                {
                    // The keyframe's frame is converted to milliseconds at the clip's FPS. The
                    // driver expands this reference curve into its own curves.
                    IMovementCurve curve = new TriggerEffectorMovementCurve(driver, keyframe.Frame.FrameToMS(parentClip.FPS));
                    curves.AddRange(driver.GetAllMovementCurvesForReferenceMovementCurve(curve, true));
                }
                // Progress is reported once per keyframe whether or not a driver exists. Once
                // cancellation is requested, the loop stops and the partial list is returned.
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
            TriggerAnimationTrack clonedTrack = new TriggerAnimationTrack(animatable, parentClip);
            // The lookup is rebuilt before the cloned keyframes are added.
            clonedTrack.RebuildKeyframeLookup(false);
            List<BotKeyframe> clonedKeyframes = new List<BotKeyframe>();
            foreach (BotKeyframe keyframe in GetAllKeyframes())
            {
                // Cloning onto the new track makes each copy refer to it.
                clonedKeyframes.Add(keyframe.CreateClone(clonedTrack));
            }
            clonedTrack.AddKeyframes(clonedKeyframes);
            return clonedTrack;
        }

        public override bool IsGraphable()
        {
            return false;
        }
    }
}
