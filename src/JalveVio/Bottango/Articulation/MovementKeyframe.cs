/*
 * Holds one point on a movement track: a position value plus bezier in and out handles whose X is
 * a time offset and whose Y is a movement offset. The Movement and tangent setters clamp what they
 * store and mark the owning track's cache dirty so the curves built from these keyframes are
 * recomputed. UpdateTangents first records each handle's X length as a fraction of the time gap to
 * its neighbour, then mirrors or zeroes handles by handle type. ReballanceAutoBezier later reuses
 * those fractions to rebuild auto-smooth handles when the neighbours move.
 */
using CalveVan;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{

    public class MovementKeyframe : BotKeyframe
    {
        private float _movement;

        public bool unbound;

        public float Movement
        {
            get
            {
                return _movement;
            }
            set
            {
                // Only a bound keyframe stores the value, clamped to 0 to 1 (1.3 becomes 1); the
                // track cache is marked dirty in either case.
                if (!unbound)
                {
                    _movement = Mathf.Clamp(value, 0, 1);
                }
                if (animationTrack != null)
                {
                    animationTrack.SetCacheDirty();
                }
            }
        }



        /// <summary>
        /// UpdateTangents mirrors the handles for AutoSmooth and FreeSmooth and zeroes them for the
        /// three Linear types; it does not change Broken handles.
        /// </summary>
        public enum KeyframeHandleType
        {
            AutoSmooth,     //mirrored
            FreeSmooth,     //not mirrored
            Broken,         //a free broken bezier
            LinearIn,       //has bezier handles, but the in is locked
            LinearOut,      //has bezier handles, but the out is locked
            LinearBoth,     //has no bezier handles and only a linear control is possible
        }

        //bezier curve handle types
        private KeyframeHandleType _handleType;

        //bezier curve knot points
        private Point _inTangent;
        private Point _outTangent;

        public KeyframeHandleType HandleType
        {
            get => _handleType;
            set
            {
                _handleType = value;
            }
        }

        public Point InTangent
        {
            get => _inTangent;
            set
            {
                // X is kept as given and only Y is limited to -2.25 to 2.25; the cache is marked
                // dirty only when a value is stored.
                if (!unbound)
                {
                    _inTangent = new Point(value.X, Mathf.Clamp(value.Y, -2.25f, 2.25f));

                    if (animationTrack != null)
                    {
                        animationTrack.SetCacheDirty();
                    }
                }
            }
        }

        public Point OutTangent
        {
            get => _outTangent;
            set
            {
                if (!unbound)
                {
                    // The out handle's Y is limited to -2.5 to 2.5.
                    _outTangent = new Point(value.X, Mathf.Clamp(value.Y, -2.5f, 2.5f));

                    if (animationTrack != null)
                    {
                        animationTrack.SetCacheDirty();
                    }
                }
            }
        }

        /// <summary>
        /// These fractions are not serialized, so a loaded keyframe starts at 0.25 until
        /// CacheDesiredXForAutoBezier recomputes them.
        /// </summary>
        [JsonIgnore]
        public double desiredInXPercentForAutoBezier = 0.25;
        [JsonIgnore]
        public double desiredOutXPercentForAutoBezier = 0.25;

        public MovementKeyframe() { }

        public MovementKeyframe(BotAnimationTrack animationTrack, int frame, float movement, bool unbound)
        {
            this.animationTrack = animationTrack;
            DirectSetFrame(frame);
            // When this runs, unbound still has its default of false, so the Movement setter
            // stores this clamped value; the flag is only assigned afterwards.
            movement = Mathf.Clamp(movement, 0, 1);
            Movement = movement;
            this.unbound = unbound;
        }

        public void ModifyMovement(float offset)
        {
            // The offset is added and the sum clamped again, so 0.9 plus 0.3 ends at 1.
            Movement += offset;
            Movement = Mathf.Clamp(Movement, 0, 1);
        }

        public override ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
        {
            // The command state is created before any field changes, so it records the prior
            // values, and Recapture after the frame move records the new ones for undo.
            MovementKeyframeEditedCommandState commandState = new MovementKeyframeEditedCommandState(this);
            Movement = ((MovementKeyframe)botKeyframe).Movement;
            InTangent = ((MovementKeyframe)botKeyframe).InTangent;
            OutTangent = ((MovementKeyframe)botKeyframe).OutTangent;
            HandleType = ((MovementKeyframe)botKeyframe).HandleType;

            // The frame is changed through the track's MoveKeyframe only after movement, tangents
            // and handle type have been copied.
            animationTrack.MoveKeyframe(this, botKeyframe.Frame);
            commandState.Recapture();
            return commandState;
        }

        public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
        {
            // The initializer runs after the constructor, so the copied tangents pass through the
            // new keyframe's clamping setters.
            return new MovementKeyframe(parentTrack, Frame, Movement, unbound)
            {
                InTangent = InTangent,
                OutTangent = OutTangent,
                HandleType = HandleType
            };
        }

        /// <summary>
        /// Without force, only AutoSmooth keyframes are rebuilt, so handles of every other type
        /// keep the lengths the user gave them.
        /// </summary>
        public void ReballanceAutoBezier(bool force = false)
        {
            //can only reballance auto bezier curves without overringding this desired value
            //when the user makes manual changes to the tangents of the autobezier
            if (!force && HandleType != KeyframeHandleType.AutoSmooth)
                return;

            //reballance the in tangent control
            MovementKeyframe keyframeBefore = animationTrack.GetKeyframeBeforeKeyframe(this) as MovementKeyframe;
            if (keyframeBefore != null)
            {
                // The in handle is built with negative X, pointing back toward the earlier
                // keyframe, while the out handle uses positive X.
                Point newTangent = ReballanceTangent(desiredInXPercentForAutoBezier, false, keyframeBefore.Frame);

                if (newTangent != null)
                {
                    InTangent = newTangent;
                }
            }

            //reballance the out tangent control
            MovementKeyframe keyframeAfter = animationTrack.GetKeyframeAfterKeyframe(this) as MovementKeyframe;
            if (keyframeAfter != null)
            {
                Point newTangent = ReballanceTangent(desiredOutXPercentForAutoBezier, true, keyframeAfter.Frame);

                if (newTangent != null)
                {
                    OutTangent = newTangent;
                }
            }
        }

        public void CacheDesiredXForAutoBezier()
        {
            BotKeyframe frameBefore = animationTrack.GetKeyframeBeforeKeyframe(this);

            BotKeyframe frameAfter = animationTrack.GetKeyframeAfterKeyframe(this);

            if (frameBefore != null)
            {
                // If FrameToMS gives 500 ms for the gap, an InTangent X of -125 gives a fraction
                // of 0.25; the absolute value makes the in fraction positive.
                long playTimeBetweenFrames = (Frame - frameBefore.Frame).FrameToMS(animationTrack.parentClip.FPS);
                desiredInXPercentForAutoBezier = (double)Mathf.Abs((float)InTangent.X) / playTimeBetweenFrames;
            }

            if (frameAfter != null)
            {

                long playTimeBetweenFrames = (frameAfter.Frame - Frame).FrameToMS(animationTrack.parentClip.FPS);
                // The out fraction keeps the sign of OutTangent.X.
                desiredOutXPercentForAutoBezier = (double)OutTangent.X / playTimeBetweenFrames;
            }

        }

        protected Point ReballanceTangent(double desiredXLengthPercent, bool xPostitive, int newOtherFrame)
        {
            // The target X length is the gap in milliseconds times the cached fraction: a 400 ms
            // gap at 0.25 gives 100, or -100 for the in handle.
            double desiredXLength = (System.Math.Abs(newOtherFrame - Frame)).FrameToMS(animationTrack.parentClip.FPS) * desiredXLengthPercent;
            if (!xPostitive)
                desiredXLength *= -1;

            double slope = 0;
            // The slope is read from the current InTangent for both handles; when its X is zero
            // there is no slope, null is returned and the caller leaves that handle unchanged.
            if (GetSlopeOfPoint(InTangent, out slope))
            {
                //everything is right, use the same desired length and the new slope
                //we are in the frame before so if this x is 1, the tangent is 2/5 of the previous frame away
                double desiredYLength = slope * desiredXLength;
                return new Point((long)desiredXLength, (float)desiredYLength);
            }

            return null;
        }

        public void UpdateTangents(bool prioritizeIn = true)
        {
            // Fractions are cached from the handles as they stand, before the mirroring below
            // changes one of them.
            CacheDesiredXForAutoBezier();

            //mirror handles
            if (HandleType == KeyframeHandleType.AutoSmooth || HandleType == KeyframeHandleType.FreeSmooth)
            {
                // The prioritized handle is the source; the other keeps its own length but takes
                // the source's slope, with X negated when the out handle is the source so the
                // rebuilt in handle points back in time.
                Point tangentToMirror = prioritizeIn ? InTangent : OutTangent;
                Point originalTangent = prioritizeIn ? OutTangent : InTangent;

                double originalLength = GetLengthOfPoint(originalTangent);

                double slope = 0;
                // A source with zero X has no slope, so the other handle is made vertical and
                // points the opposite way in Y.
                if (!GetSlopeOfPoint(tangentToMirror, out slope))
                {
                    //handle curve is vertical, we can just use the new mirrored x and y
                    double desiredYLength = originalLength * Math.Sign(tangentToMirror.Y);
                    // With a positive source Y and an original length of 0.5, the other handle
                    // becomes (0, -0.5).
                    originalTangent = new Point(0, (float)desiredYLength * -1);

                    if (prioritizeIn)
                        OutTangent = originalTangent;
                    else
                        InTangent = originalTangent;

                    return;
                }

                //we can now create the new slope from this value and the length of the originally modified tangent

                originalTangent = GetPointFromSlopeAndLength(slope, originalLength, !prioritizeIn);

                if (prioritizeIn)
                    OutTangent = originalTangent;
                else
                    InTangent = originalTangent;
            }
            else if (HandleType == KeyframeHandleType.LinearIn)
            {
                InTangent = new Point(0, 0);
            }
            else if (HandleType == KeyframeHandleType.LinearOut)
            {
                OutTangent = new Point(0, 0);
            }
            else if (HandleType == KeyframeHandleType.LinearBoth)
            {
                InTangent = new Point(0, 0);
                OutTangent = new Point(0, 0);
            }
        }

        protected double GetLengthOfPoint(Point point)
        {
            // The length mixes X in milliseconds and Y in movement units as one Euclidean
            // distance.
            return Math.Sqrt((double)(point.X * point.X) + (double)(point.Y * point.Y));
        }

        /// <returns>whether or not the point had a line vertical enough to produce a slope </returns>
        protected bool GetSlopeOfPoint(Point point, out double slope)
        {
            // A zero X yields no slope; callers treat that as a vertical handle.
            if (point.X != 0)
            {
                slope = point.Y / point.X;
                return true;
            }
            else
            {
                slope = 0;
                return false;
            }
        }
        protected Point GetPointFromSlopeAndLength(double slope, double length, bool negativeX)
        {
            //x^2 + (mx)^2 = length
            //x^2 + m^2(x^2) = length
            //x^2(1 + m^2) = length
            //x = length / (sqrt(1 + m^2)) 
            double newX = length / (Math.Sqrt(1 + (slope * slope)));
            // With slope 1 and length 10, X is 10/√2 ≈ 7.07; Y is taken from this unrounded X
            // before the cast to long truncates X to 7.
            if (negativeX)
                newX *= -1;

            double newY = slope * newX;

            return new Point((long)newX, (float)newY);
        }
    }
}
