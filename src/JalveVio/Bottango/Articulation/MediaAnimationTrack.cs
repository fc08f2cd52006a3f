/*
 * Drives media playback from keyframes, where each keyframe marks a point at which the effector's
 * media starts playing from its beginning. GetDriverTarget turns a play time into a
 * MediaDriverTarget holding the keyframe being played and the offset into its media, or a target
 * with no keyframe when nothing should play. GetAllCurves builds one span per keyframe, shortened
 * by the next keyframe and by the clip end. Mute and stop requests are passed to the
 * BotMediaAnimatableDriver.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace JalveVio.Bottango.Articulation
{
    [Serializable]
    public class MediaAnimationTrack : BotAnimationTrack
    {
        /// <summary>
        /// Not saved with the track, so a reloaded track starts unmuted.
        /// </summary>
        [JsonIgnore]
        public bool muted;

        /// <summary>
        /// Constructor required by JSON builder
        /// </summary>
        public MediaAnimationTrack()
        {
        }

        /// <summary>
        /// Constructor that sets the animatable and parent clip
        /// </summary>
        /// <param name="animatable"></param>
        /// <param name="parentClip"></param>
        public MediaAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip) { }

        public override IAnimatableDriverTarget GetDriverTarget(long playTime)
        {
            // Muting only short-circuits audio effectors; other media effectors still resolve a
            // target while muted.
            if(muted && animatable is BotAudioEffector)
            {
                return null;
            }

            BotMediaAnimatableDriver driver = GetAnimatableDriver() as BotMediaAnimatableDriver;
            BotMediaEffector target = animatable as BotMediaEffector;
            var position = GetTimeframePosition(playTime, parentClip.FPS);
            switch (position.useType)
            {
                case BotAnimationTrack.TimeframePosition.UseType.UseHome:
                    return new MediaDriverTarget(driver, null, 0);
                case BotAnimationTrack.TimeframePosition.UseType.UseKey1:
                    // UseKey1 is also returned when play time lies before the first keyframe, so
                    // this check yields a silent target until that keyframe starts.
                    if (playTime >= (position.botKeyframe1.Frame.FrameToMS(parentClip.FPS)))
                    {
                        // Offset into the media, e.g. keyframe at 1000 ms and play time 1500 ms
                        // gives 500 ms.
                        long timeToPass = playTime - (position.botKeyframe1.Frame.FrameToMS(parentClip.FPS));
                        // Once the offset runs past the media length, playback has finished and a
                        // silent target is returned.
                        if (timeToPass <= target.lengthInMS)
                        {
                            return new MediaDriverTarget(driver, position.botKeyframe1 as MediaKeyframe, timeToPass);
                        }
                    }
                    return new MediaDriverTarget(driver, null, 0);

                case BotAnimationTrack.TimeframePosition.UseType.UseNormalizedPositon:
                    // Play time lies between two keyframes here, so the offset from the earlier
                    // keyframe is never negative; the later keyframe takes over only once it is
                    // reached.
                    long timeToPassInk12 = playTime - (position.botKeyframe1.Frame.FrameToMS(parentClip.FPS));
                    if (timeToPassInk12 <= target.lengthInMS)
                    {
                        return new MediaDriverTarget(driver, position.botKeyframe1 as MediaKeyframe, timeToPassInk12);
                    }
                    return new MediaDriverTarget(driver, null, 0);

                default:
                    return new MediaDriverTarget(driver, null, 0);
            }
        }

        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
        {
            // An existing keyframe at the frame is left untouched and nothing is reported.
            if(GetKeyframeFromFrame(frame) != null)
            {
                return new List<KeyframeInsertResult>(); 
            }
            // The new keyframe is returned to the caller without being placed in the lookup; the
            // driver target and soloed index play no part in it.
            var inserted = GetInsertedKeyframe(driverTarget, frame) as MediaKeyframe;

            return new List<KeyframeInsertResult>()
            {
                new KeyframeInsertResult(inserted, null, null)
            };
        }

        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            // Each keyframe records the effector's media length at the time it is created.
            return new MediaKeyframe(this, frame, (animatable as BotMediaEffector).lengthInMS);
        }

        public override void HandlePlayStopped()
        {
            base.HandlePlayStopped();
            (GetAnimatableDriver() as BotMediaAnimatableDriver).HandleStop();
        }

        public override List<IMovementCurve> GetAllCurves(System.Threading.CancellationToken cancellationToken, System.Action onProgress)
        {
            List<IMovementCurve> curvesToReturn = new List<IMovementCurve>();

            foreach (var keyframe in GetAllKeyframes())
            {
                BotKeyframe nextKeyframe = GetKeyframeAfterKeyframe(keyframe);

                long start = keyframe.Frame.FrameToMS(parentClip.FPS);
                long length = (animatable as BotMediaEffector).lengthInMS;

                //shorten lengths if they overlap
                if (nextKeyframe != null)
                {
                    long nextStart = nextKeyframe.Frame.FrameToMS(parentClip.FPS);
                    // Example: start 1000 ms, media 3000 ms, next keyframe at 2500 ms gives length
                    // 1500 ms.
                    if (nextStart < start + length)
                    {
                        length = nextStart - start;
                    }
                }
                //or if they trim
                long clipLength = parentClip.durationInFrames.FrameToMS(parentClip.FPS);
                // Applied after the overlap cut; with a clip ending at 2000 ms the span above
                // shrinks again to 1000 ms.
                if(start + length > clipLength)
                {
                    length = clipLength - start;
                }

                var curve = new MediaMovementCurve(
                    this,
                    start,
                    length,
                    null);
                curvesToReturn.AddRange(GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(curve, includeSiblingsAndSubanimatables: true));
                onProgress?.Invoke();
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
            }
            return curvesToReturn;
        }

        public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
        {
            var toReturn = new MediaAnimationTrack(animatable, parentClip);
            // Gives the clone an empty lookup sized from its own parent clip before the cloned
            // keyframes are indexed into it.
            toReturn.RebuildKeyframeLookup(false);

            List<BotKeyframe> keyframes = new List<BotKeyframe>();

            foreach (var keyframe in GetAllKeyframes())
            {
                keyframes.Add(keyframe.CreateClone(toReturn));
            }

            toReturn.AddKeyframes(keyframes);
            return toReturn;
        }

        /// <summary>
        /// The driver is told before the flag changes, so GetDriverTarget sees the new mute state
        /// only after the driver has handled it.
        /// </summary>
        public void SetMute(bool muted)
        {
            (GetAnimatableDriver() as BotMediaAnimatableDriver).HandleMute(muted);
            this.muted = muted;
        }

        /// <summary>
        /// Always false, ignoring the base checks for invalid tracks and the ungraphable override.
        /// </summary>
        public override bool IsGraphable()
        {
            return false;
        }
    }
}
