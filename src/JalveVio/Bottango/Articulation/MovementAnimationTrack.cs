using CalveVan;
using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// A track of keyframes for one movement value, joined by bezier segments whose X is play time
    /// in ms and whose Y is the movement.
    /// </summary>
    public class MovementAnimationTrack : BotAnimationTrack
    {
        /// <summary>
        /// When set, keyframes are created unbound, so their Movement and tangent setters skip
        /// their 0 to 1 and tangent clamps.
        /// </summary>
        public bool unbound;
        /// <summary>
        /// Set when this track is one dimension of a dimensional track; home targets and soloed
        /// SetALL edits are then routed through it.
        /// </summary>
        public DimensionalAnimationTrack parentDimensionalTrack;
        // needed for serialization
        public MovementAnimationTrack() { }

        public MovementAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip, bool unbound) : base(animatable, parentClip)
        {
            this.unbound = unbound;   
        }

        /// <summary>
        /// Between two keyframes the curve is sampled at the play time; otherwise the exact key or
        /// the home target is used.
        /// </summary>
        public override IAnimatableDriverTarget GetDriverTarget(long playTimeInMS)
        {
            IAnimatableDriver animatableDriver = GetAnimatableDriver();
            TimeframePosition timeframePosition = GetTimeframePosition(playTimeInMS, parentClip.FPS);

            switch (timeframePosition.useType)
            {
                case TimeframePosition.UseType.UseKey1:
                    //we'll use the exact position of this keyframe
                    return new MovementDriverTarget(animatableDriver, ((MovementKeyframe)timeframePosition.botKeyframe1).Movement);

                case TimeframePosition.UseType.UseNormalizedPositon:
                    //we'll use the normalized position for the playtime on the position curve
                    BezierCurve curveForKeyframes = GetBezierCurveForKeyframes(timeframePosition.botKeyframe1, timeframePosition.botKeyframe2);

                    //make sure the query time falls in the proper segment of the full curve
                    playTimeInMS = MathExtensionClamp.Clamp(playTimeInMS, timeframePosition.botKeyframe1.Frame.FrameToMS(parentClip.FPS), timeframePosition.botKeyframe2.Frame.FrameToMS(parentClip.FPS));

                    // The bezier is queried by time in ms, so the result is the curve's Y at that
                    // time, which is then treated as a normalized movement.
                    float xQueryTime = curveForKeyframes.Evaluate(playTimeInMS, CurveResolution.Medium);

                    // Tangent overshoot can push the curve outside 0 to 1, so on a bound track the
                    // sampled value is clamped back into the normalized range.
                    if (!unbound)
                        xQueryTime = Mathf.Clamp(xQueryTime, 0, 1);

                    return new MovementDriverTarget(animatableDriver, xQueryTime);

                case TimeframePosition.UseType.UseHome:
                default:
                    return GetHomeTarget();
            }
        }

        /// <summary>
        /// Returns an empty list when an existing keyframe was updated in place or the track was
        /// skipped, and one insert result when a keyframe was added.
        /// </summary>
        public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame, int? soloedDimensionalIndex)
        {
            // The soloed index is compared with this track's place in the parent's internal
            // tracks, so only the soloed dimension gets a keyframe.
            if(soloedDimensionalIndex != null && parentDimensionalTrack!= null && parentDimensionalTrack.internalTracks.IndexOf(this) != soloedDimensionalIndex)
            {
                // don't create a MovementKeyframe if we're in SetALL mode and this isn't the Dimension we're on
                return new List<KeyframeInsertResult>();
            }

            BotKeyframe existingKeyframe = GetKeyframeFromFrame(frame);

            //we're at a Keyframe! we'll just add data to it
            if (existingKeyframe != null)
            {
                ((MovementKeyframe)existingKeyframe).Movement = ((MovementDriverTarget)driverTarget).targetMovement;
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(existingKeyframe, false));
                return new List<KeyframeInsertResult>();
            }

            //we're inbetween keyframes still

            KeyframeInsertionNeighbor frameBeforeNeighbor = null;

            // Neighbors are wrapped before the insert because GetInsertedKeyframe rewrites their
            // tangents while bisecting the curve.
            BotKeyframe keyframeBeforeFrame = GetKeyframeBeforeFrame(frame);
            if (keyframeBeforeFrame != null && keyframeBeforeFrame is MovementKeyframe)
            {
                frameBeforeNeighbor = new KeyframeInsertionNeighbor(keyframeBeforeFrame as MovementKeyframe);
            }
            KeyframeInsertionNeighbor frameAfterNeighbor = null;
            BotKeyframe keyframeAfterFrame = GetKeyframeAfterFrame(frame);
            if (keyframeAfterFrame != null && keyframeAfterFrame is MovementKeyframe)
            {
                frameAfterNeighbor = new KeyframeInsertionNeighbor(keyframeAfterFrame as MovementKeyframe);
            }

            MovementKeyframe newKeyframe = GetInsertedKeyframe(driverTarget, frame) as MovementKeyframe;

            AddKeyframes(new List<BotKeyframe>() { newKeyframe });

            // Capture runs after the insert so each neighbor holds its post-insert tangents next
            // to the ones kept before.
            if (frameBeforeNeighbor != null)
                frameBeforeNeighbor.Capture();
            if (frameAfterNeighbor != null)
                frameAfterNeighbor.Capture();

            return new List<KeyframeInsertResult>() { new KeyframeInsertResult(newKeyframe, frameBeforeNeighbor, frameAfterNeighbor) };
        }

        /// <summary>
        /// New keyframes between two others take their tangents from splitting the existing curve,
        /// so the shape of the motion stays as it was.
        /// </summary>
        protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            BotKeyframe keyframeBeforeFrame = GetKeyframeBeforeFrame(frame);
            BotKeyframe keyframeAfterFrame = GetKeyframeAfterFrame(frame);
            MovementKeyframe newKeyframe = new MovementKeyframe(this, frame, (driverTarget as MovementDriverTarget).targetMovement, unbound);

            //we're in between keyframes, so store curve positions
            if (keyframeBeforeFrame != null && keyframeAfterFrame != null)
            {
                MovementKeyframe motionKeyframeBeforeFrame = (MovementKeyframe)keyframeBeforeFrame;
                MovementKeyframe motionKeyframeAfterFrame = (MovementKeyframe)keyframeAfterFrame;

                // A shared handle type is kept; mixed neighbors fall back to AutoSmooth.
                if (motionKeyframeBeforeFrame.HandleType == motionKeyframeAfterFrame.HandleType)
                {
                    //if the handle types are the same, use that for this new one too
                    newKeyframe.HandleType = motionKeyframeBeforeFrame.HandleType;
                }
                else
                {
                    //by default, we'll just use an Auto Smooth Handle
                    newKeyframe.HandleType = MovementKeyframe.KeyframeHandleType.AutoSmooth;
                }

                if (newKeyframe.HandleType == MovementKeyframe.KeyframeHandleType.AutoSmooth || newKeyframe.HandleType == MovementKeyframe.KeyframeHandleType.FreeSmooth || newKeyframe.HandleType == MovementKeyframe.KeyframeHandleType.Broken)
                {
                    //for any smooth bezier curve, we can just bisect the curve and use those tengent locations

                    //get the B Curve we're bisecting
                    BezierCurve fullCurve = GetBezierCurveForKeyframes(keyframeBeforeFrame, keyframeAfterFrame);
                    BezierCurve newCurvePart1;
                    BezierCurve newCurvePart2;

                    // One recursion level is enough here because the split time lies between the
                    // two keyframe times.
                    fullCurve.Bisect(frame.FrameToMS(parentClip.FPS), out newCurvePart1, out newCurvePart2, maximumRecursionDepth: 1);
                    // Bisect yields a null part when the split time lands on an end point, which
                    // means a keyframe already sits at this frame.
                    if (newCurvePart1 == null || newCurvePart2 == null)
                    {
                        Debug.LogError("Inserting a keyframe where there already is one. This should be guarded agaisnt.");
                        return null;
                    }

                    // The split's inner controls become the new keyframe's tangents, and the outer
                    // controls replace the neighbors' tangents, so the two new segments retrace
                    // the old curve.
                    newKeyframe.InTangent = newCurvePart1.EndControl;
                    newKeyframe.OutTangent = newCurvePart2.StartControl;
                    motionKeyframeBeforeFrame.OutTangent = newCurvePart1.StartControl;
                    motionKeyframeAfterFrame.InTangent = newCurvePart2.EndControl;

                    EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(this, new List<BotKeyframe>() { keyframeBeforeFrame, keyframeAfterFrame }, false));
                }
                else
                {
                    //for linear keyframes, just set the tangents to zero.
                    newKeyframe.InTangent = new Point(0, 0);
                    newKeyframe.OutTangent = new Point(0, 0);
                    // Linear handle types are applied through UpdateTangents, which zeroes the
                    // locked sides.
                    newKeyframe.UpdateTangents(true);
                }

            }
            else //we're not between 2 keyframes, so lets make this keyframe more in and out
            {
                // With no keyframe on one side or both, a flat AutoSmooth handle reaching 1000 ms
                // each way gives an ease in and out, with 25% of the segment as the later
                // rebalance target.
                newKeyframe.HandleType = MovementKeyframe.KeyframeHandleType.AutoSmooth;
                newKeyframe.InTangent = new Point(-1000, 0);
                newKeyframe.OutTangent = new Point(1000, 0);
                newKeyframe.desiredInXPercentForAutoBezier = 0.25;
                newKeyframe.desiredOutXPercentForAutoBezier = 0.25;
            }

            return newKeyframe;
        }

        /// <summary>
        /// The curve is built for this track's driver and expanded by the driver into every
        /// movement curve it affects.
        /// </summary>
        protected override List<IMovementCurve> GetMovementCurvesForKeyframes(BotKeyframe keyframe1, BotKeyframe keyframe2)
        {
            IMovementCurve movementCurve = new CurvedDriverMovementCurve(GetAnimatableDriver(), GetBezierCurveForKeyframes(keyframe1, keyframe2));

            return animatable.GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(movementCurve, true);
        }

        /// <summary>
        /// Each frame is converted with its own keyframe's clip FPS; the outgoing tangent of
        /// keyframe1 and the incoming tangent of keyframe2 are the controls.
        /// </summary>
        public BezierCurve GetBezierCurveForKeyframes(BotKeyframe keyframe1, BotKeyframe keyframe2)
        {
            long timeX1 = keyframe1.Frame.FrameToMS(keyframe1.animationTrack.parentClip.FPS);
            long timeX2 = keyframe2.Frame.FrameToMS(keyframe2.animationTrack.parentClip.FPS);

            Point p1 = new Point(timeX1, ((MovementKeyframe)keyframe1).Movement);
            Point p2 = new Point(timeX2, ((MovementKeyframe)keyframe2).Movement);

            return new BezierCurve(p1, ((MovementKeyframe)keyframe1).OutTangent, p2, ((MovementKeyframe)keyframe2).InTangent);
        }

        [Obsolete("ms", true)]
        public BezierCurve GetBezierCurveForPlaytime(float time1, float time2)
        {
            return null;
        }

        /// <summary>
        /// Returns the piece of the curve between time1 and time2; outside the keyed range the
        /// value is held flat.
        /// </summary>
        public BezierCurve GetBezierCurveForPlaytime(long time1, long time2)
        {
            MovementKeyframe keyframe1 = (MovementKeyframe)GetKeyframeOrEarlier(time1);
            MovementKeyframe keyframe2 = (MovementKeyframe)GetKeyframeOrLater(time2);

            // Zero tangents on both ends make a straight, flat segment at the held value.
            if (keyframe1 == null && keyframe2 == null)//there are no frames on this track. Use the home position as a static position for a linear segment
            {
                MovementDriverTarget homeTarget = GetHomeTarget();

                Point p1 = new Point(time1, homeTarget.targetMovement);
                Point p2 = new Point(0, 0);

                Point p3 = new Point(time2, homeTarget.targetMovement);
                Point p4 = new Point(0, 0);
                return new BezierCurve(p1, p2, p3, p4);

            }
            else if (keyframe1 == null)//if this is null, keyframe2 is the first keyframe on this track in time
            {
                //we're using the location of the first keyframe, in its entirety
                Point p1 = new Point(time1, keyframe2.Movement);
                Point p2 = new Point(0, 0);
                Point p3 = new Point(time2, keyframe2.Movement);
                Point p4 = new Point(0, 0);
                return new BezierCurve(p1, p2, p3, p4);
            }
            else if (keyframe2 == null)//if this is null, keyframe1 is the last keyframe on this track in time
            {
                //we're using the location of the last keyframe, in its entirety
                Point p1 = new Point(time1, keyframe1.Movement);
                Point p2 = new Point(0, 0);
                Point p3 = new Point(time2, keyframe1.Movement);
                Point p4 = new Point(0, 0);
                return new BezierCurve(p1, p2, p3, p4);
            }

            BezierCurve curveForKeyframe = GetBezierCurveForKeyframes(keyframe1, keyframe2);
            BezierCurve firstBisection;
            BezierCurve firstBisection2;

            BezierCurve secondBisection;
            BezierCurve secondBisection2;

            // The first split cuts off everything before time1; when it returns only one part,
            // that part is used for the second split at time2.
            curveForKeyframe.Bisect(time1, out firstBisection, out firstBisection2, maximumRecursionDepth: 1);
            if (firstBisection2 == null)
            {
                firstBisection2 = firstBisection;
            }
            firstBisection2.Bisect(time2, out secondBisection, out secondBisection2, maximumRecursionDepth: 1);

            // When time2 lies on the end of the remaining curve the second split gives only its
            // later part, which is then the wanted piece.
            if (secondBisection == null)
            {
                return secondBisection2;
            }
            return secondBisection;
        }

        /// <summary>
        /// The clone's keyframe lookup is rebuilt before cloned keyframes are added, so they are
        /// filed against the new track.
        /// </summary>
        public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
        {
            MovementAnimationTrack clonedTrack = new MovementAnimationTrack(animatable, parentClip, unbound);
            clonedTrack.RebuildKeyframeLookup(false);
            List<BotKeyframe> clonedKeyframes = new List<BotKeyframe>() { };
            foreach (BotKeyframe keyframe in GetAllKeyframes())
            {
                clonedKeyframes.Add(keyframe.CreateClone(clonedTrack));
            }
            clonedTrack.AddKeyframes(clonedKeyframes);
            clonedTrack.unbound = unbound;

            return clonedTrack;
        }

        /// <summary>
        /// Dimensional sub-tracks ask their parent for home, since home is kept per dimension there
        /// rather than by the driver.
        /// </summary>
        private MovementDriverTarget GetHomeTarget()
        {
            if(parentDimensionalTrack != null)
            {
                // if we're on a dimensional track, we need the dimensional track to jkeep track of the home position
                return (MovementDriverTarget)parentDimensionalTrack.GetHomeTargetForSubtrack(this);
            }
            return (MovementDriverTarget)animatable.GetAnimatableDriver().GetHomeTarget();
        }
    }
}
