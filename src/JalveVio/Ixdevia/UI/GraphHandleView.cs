/*
 * Turns one movement keyframe into the rect positions of its tangent handle tips.
 * GetHandlePositions decides which tips exist from the handle type and from whether the keyframe
 * is first or last. GetHandlePosition places each tip, taking x from the time stamp view at the
 * keyframe time plus tangent X, and y from movement plus tangent Y mapped through the handles
 * view's yMinMax.
 */
using JalveVio.Core;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalveVio.Ixdevia.UI
{
    public class GraphHandleView
    { 
        public GraphTrackHandlesView handlesView;
        public Bottango.Articulation.MovementKeyframe keyframe;

        public Bottango.UI.TimeStampView timeStampView;


        public GraphHandleView(Bottango.Articulation.MovementKeyframe keyframe, GraphTrackHandlesView handlesView, Bottango.UI.TimeStampView timeStampView)
        {
            this.keyframe = keyframe;
            this.handlesView = handlesView;
            this.timeStampView = timeStampView;
        }

        public (Vector2?, Vector2?) GetHandlePositions(bool isFirst, bool isLast)
        {
            bool hasIn = true;
            bool hasOut = true;

            if (keyframe.HandleType == Bottango.Articulation.MovementKeyframe.KeyframeHandleType.LinearBoth)
            {
                hasIn = false;
                hasOut = false;
            }
            else if (keyframe.HandleType == Bottango.Articulation.MovementKeyframe.KeyframeHandleType.LinearIn)
            {
                hasIn = false;
                hasOut = true;
            }
            else if (keyframe.HandleType == Bottango.Articulation.MovementKeyframe.KeyframeHandleType.LinearOut)
            {
                hasIn = true;
                hasOut = false;
            }
            else
            {
                hasIn = true;
                hasOut = true;
            }

            // The first keyframe never has an in tip and the last never has an out tip, whatever
            // the handle type; a null entry means no tip.
            if (isFirst)
            {
                hasIn = false;
            }
            if (isLast)
            {
                hasOut = false;
            }

            return (hasIn ? GetHandlePosition(true) : null, hasOut ? GetHandlePosition(false) : null);
        }


        private Vector2 GetHandlePosition(bool inTangent)
        {
            // The frame is converted to milliseconds at the clip's FPS, so tangent X is added as a
            // millisecond offset.
            long kfTimeMS = AnimationTimeUtils.FrameToMS(keyframe.Frame, keyframe.animationTrack.parentClip.FPS);

            // Dividing by this factor multiplies by the range, mapping movement 0 to yMinMax.x and
            // 1 to yMinMax.y: with (100, 300), movement 0.5 plus tangent Y 0.25 gives 0.75 * 200 +
            // 100 = 250.
            float magnifyMovement = 1 / (handlesView.yMinMax.y - handlesView.yMinMax.x);
            if (inTangent)
            {
                float x = timeStampView.GetRectTransformPositionFromPlaytime(kfTimeMS + keyframe.InTangent.X, true);
                float y = (keyframe.Movement + keyframe.InTangent.Y) / magnifyMovement + handlesView.yMinMax.x;
                return new Vector2(x, y);
            }
            else
            {
                float x = timeStampView.GetRectTransformPositionFromPlaytime(kfTimeMS + keyframe.OutTangent.X, true);
                float y = (keyframe.Movement + keyframe.OutTangent.Y) / magnifyMovement + handlesView.yMinMax.x;
                return new Vector2(x, y);
            }
        }
    }
}
