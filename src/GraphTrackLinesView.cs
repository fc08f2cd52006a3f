/*
 * Draws a graph track's movement curve as Bezier segments split across several
 * TrackLineImageBuilder renderers. Draw turns each pair of neighbouring keyframes into a curve in
 * normalized space, running from 0 at one keyframe to 1 at the next with movement as y, and groups
 * the curves so each renderer stays within a vertex budget. It then grows or shrinks the renderer
 * pool to the group count and hands each renderer its curves, x positions, yMinMax and a slope
 * limit from the driver's maximum speed. Configure and UpdateYMinMax must run first.
 */
using CalveVan;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GraphTrackLinesView : MonoBehaviour
{
    [SerializeField] private TimeStampView timeStampView;

    [SerializeField] private AnimationTrackColors colors;

    [SerializeField] private Sprite errorableSprite;
    [SerializeField] private Sprite solidSprite;

    [SerializeField] private TrackLineImageBuilder lineTemplate;
    [SerializeField] private Transform lineSpawnParent;

    /// <summary>
    /// Pool of renderers reused across Draw calls; index i renders segment i.
    /// </summary>
    private List<TrackLineImageBuilder> instantiatedRenderers = new List<TrackLineImageBuilder>();


    #region Standard Track Editor Methods

    private JalveVio.Ixdevia.UI.ConsolidatedGraphTrackKeyframesView graphTrackView;
    private Vector2 yMinMax;

    /// <summary>
    /// Vertex budget per renderer; at 392 vertices per keyframe this allows 153 keyframes each, so
    /// 400 keyframes need 3 renderers.
    /// </summary>
    private const int MAX_VTRX_PER_RENDERER = 60000;

    public void Configure(JalveVio.Ixdevia.UI.ConsolidatedGraphTrackKeyframesView graphTrackView)
    {
        this.graphTrackView = graphTrackView;
    }

    public void UpdateYMinMax(Vector2 yMinMax)
    {
        this.yMinMax = yMinMax;
    }

    public void Draw()
    {


        int vtrxPerTrail = 392;

        int maxKeyframesPerRenderer = Mathf.FloorToInt((float)MAX_VTRX_PER_RENDERER / vtrxPerTrail);

        int segmentCount = Mathf.CeilToInt((float)graphTrackView.track.GetKeyframeCount() / (float)maxKeyframesPerRenderer);



        // Only a movement track with no parent dimensional track gets a speed limit; for any other
        // track maxMS stays null and slope checking is off.
        long? maxMS = null;
        if (graphTrackView.track is MovementAnimationTrack
            && (graphTrackView.track as MovementAnimationTrack).parentDimensionalTrack == null)
        {
            maxMS = graphTrackView.track.GetAnimatableDriver().GetMaximumSpeedOfMoveInMS(
                graphTrackView.track.GetAnimatableDriver().GetMinimumTarget(),
                graphTrackView.track.GetAnimatableDriver().GetMaximumTarget());
        }


        float heightRange = yMinMax.y - yMinMax.x;


        float lineEndClampVal = 0;
        bool clampLinesAfterMax = true;

        if(maxMS != null)
        {
            // Turns the full-range move time into a width, so heightRange divided by it is the
            // steepest slope the driver can follow; a height of 200 over a width of 50 gives 4. A
            // width of 0 or less turns checking off instead of being divided by.
            float maxPlaytimeWidth = timeStampView.GetRectTransformPositionFromPlaytime(maxMS.Value, true);
            if(maxPlaytimeWidth > 0)
            {
                lineEndClampVal = heightRange / maxPlaytimeWidth;
            }
            else
            {
                clampLinesAfterMax = false;
            }
            
        }
        else
        {
            clampLinesAfterMax = false;
        }


        List<List<FloatBezierCurve>> curveLists = new List<List<FloatBezierCurve>>();
        List<List<float>> xPosLists = new List<List<float>>();
        for (int i = 0; i < segmentCount; ++i)
        {
            curveLists.Add(new List<FloatBezierCurve>());
            xPosLists.Add(new List<float>());
        }

        // The segment being filled and how many curves it holds so far.
        int currentSegmentIndex = 0;

        int indexInSegment = 0;

        for (int i = 0; i < graphTrackView.keyframes.Length; ++i)
        {
            var keyframe = graphTrackView.keyframes[i] as MovementKeyframe;
            if(keyframe == null)
            {
                continue;
            }
            // x uses the array index i, and slots that are empty or not movement keyframes are
            // skipped by the check above.
            float x = graphTrackView.xSpacing * i;
            xPosLists[currentSegmentIndex].Add(x);

            // Look forward to find the *next* keyframe to get the end point for the curve
            MovementKeyframe nextKeyframe = null;
            for (int j = i + 1; j < graphTrackView.keyframes.Length; j++)
            {
                if (graphTrackView.keyframes[j] != null)
                {
                    nextKeyframe = graphTrackView.keyframes[j] as MovementKeyframe;
                    break;
                }
            }

    

            // If there are no keyframes after this one, we are done
            if (nextKeyframe == null)
            {
                break;
            }

            // Curves live in a unit span: x runs from 0 to 1 between the two keyframe times, and y
            // is raw movement.
            FloatPoint start = new FloatPoint(0, keyframe.Movement);
            FloatPoint end = new FloatPoint(1, nextKeyframe.Movement);

            // Tangent X offsets are in milliseconds, so each is placed in time and mapped into
            // that 0..1 span; keyframes at 1000 and 2000 ms with out tangent X 250 give 0.25.
            long keyframeMS = AnimationTimeUtils.FrameToMS(keyframe.Frame, keyframe.animationTrack.parentClip.FPS);
            long nextKMS = AnimationTimeUtils.FrameToMS(nextKeyframe.Frame, keyframe.animationTrack.parentClip.FPS);
            long keyframeTangentOut = keyframeMS + keyframe.OutTangent.X;
            FloatPoint outTangent = new FloatPoint(NonRestrictedInverseLerp(keyframeMS, nextKMS, keyframeTangentOut),
                keyframe.OutTangent.Y);

            // Likewise, in tangent X -250 on the keyframe at 2000 ms gives 0.75, which becomes
            // -0.25 after the shift below.
            long nextKeyframeTangentIn = nextKMS + nextKeyframe.InTangent.X;
            FloatPoint inTangent = new FloatPoint
                (NonRestrictedInverseLerp(keyframeMS, nextKMS, nextKeyframeTangentIn) - 1f, // - 1f because Y is flipped for inTangents in the Model, so need to account for it here.
                nextKeyframe.InTangent.Y);

            FloatBezierCurve curve = new FloatBezierCurve(start, outTangent, end, inTangent);
            curveLists[currentSegmentIndex].Add(curve);

            // Increment how many keyframes we added to the current segment, and if we are over the limit, move on to the next segment
            indexInSegment++;
            if (indexInSegment >= maxKeyframesPerRenderer)
            {
                // Closing a full segment appends the next keyframe's x, and that keyframe's x also
                // opens the following segment on a later pass. Together with the break above, each
                // segment ends up with one more x than it has curves.
                float nextX = graphTrackView.xSpacing * nextKeyframe.Frame;
                xPosLists[currentSegmentIndex].Add(nextX);

                currentSegmentIndex++;
                indexInSegment = 0;
            }
        }

        // Resizes the pool to segmentCount: missing renderers are cloned from lineTemplate and
        // activated, and when the pool is at least that large, those past segmentCount are
        // destroyed, which removes none when the sizes match.
        if (instantiatedRenderers.Count < segmentCount)
        {
            for (int i = instantiatedRenderers.Count; i < segmentCount; ++i)
            {
                TrackLineImageBuilder lineBuilder = Instantiate(lineTemplate, lineSpawnParent);
                lineBuilder.gameObject.SetActive(true);
                lineBuilder.Configure();
                instantiatedRenderers.Add(lineBuilder);
            }
        }
        else if (instantiatedRenderers.Count + 1 > segmentCount)
        {
            List<TrackLineImageBuilder> remove = new List<TrackLineImageBuilder>();
            for (int i = segmentCount; i < instantiatedRenderers.Count; ++i)
            {
                remove.Add(instantiatedRenderers[i]);
            }

            foreach (var view in remove)
            {
                Destroy(view.gameObject);
                instantiatedRenderers.Remove(view);
            }
        }
        UpdateColors();

        // Every renderer gets the shared slope settings and its own curves and x positions, then
        // is marked dirty to redraw.
        for (int i = 0; i < segmentCount; ++i)
        {
            instantiatedRenderers[i].maxSlope = lineEndClampVal;
            instantiatedRenderers[i].invalidIfSlopeGreater = clampLinesAfterMax;
            instantiatedRenderers[i].yMinMax = yMinMax;
            instantiatedRenderers[i].curves = curveLists[i];
            instantiatedRenderers[i].xPos = xPosLists[i];
            instantiatedRenderers[i].SetDirty();
        }
    }

    /// <summary>
    /// Inverse lerp without clamping, so tangents reaching past either keyframe map below 0 or
    /// above 1; equal times return 0 instead of dividing by zero.
    /// </summary>
    float NonRestrictedInverseLerp(long a, long b, float v)
    {
        if(b == a)
        {
            return 0;
        }
        return (float)((v - a) / (double)(b - a));
    }

    public void UpdateIndex(int index)
    {
    }

    /// <summary>
    /// Applies the track's primary color to every pooled renderer; Draw calls this after resizing,
    /// so new renderers are colored too.
    /// </summary>
    public void UpdateColors()
    {
        for (int i = 0; i < instantiatedRenderers.Count; ++i)
        {
            instantiatedRenderers[i].color = colors.GetTrackColorsForTrack(graphTrackView.track).primary;
        }
    }

    /// <summary>
    /// Destroys the renderer objects but leaves their entries in the list.
    /// </summary>
    public void Dispose()
    {
        for (int i = 0; i < instantiatedRenderers.Count; ++i)
        {
            Destroy(instantiatedRenderers[i].gameObject);
        }
    }


    #endregion Standard Track Editor Methods
}
