using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Turns the targets recorded for one animatable into keyframes for its track. Samples are first
/// reduced to one per frame; movement is then fitted with as few bezier keyframes as keep every
/// frame within the allowed error, on/off keys are placed where the state changes and trigger keys
/// on every frame that fired.
/// </summary>
public class SamplesToKeyframesGenerator
{
    private readonly List<CurveGenerationSample> samples;
    private readonly BotAnimationTrack track;
    private readonly float curveFitError;

    public SamplesToKeyframesGenerator(List<CurveGenerationSample> samples, BotAnimationTrack track, float curveFitError)
    {
        this.samples = samples ?? new List<CurveGenerationSample>();
        this.track = track;
        this.curveFitError = curveFitError;
    }

    /// <summary>
    /// Keyframes per track to insert them in: the track itself, or the dimension tracks of a
    /// dimensional track.
    /// </summary>
    public Dictionary<BotAnimationTrack, List<BotKeyframe>> GenerateKeyframes()
    {
        Dictionary<BotAnimationTrack, List<BotKeyframe>> result = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
        if (track == null)
        {
            return result;
        }

        List<CurveGenerationSample> frameSamples = GetOneSamplePerFrame();
        if (frameSamples.Count == 0)
        {
            return result;
        }

        if (track is DimensionalAnimationTrack)
        {
            DimensionalAnimationTrack dimensionalTrack = track as DimensionalAnimationTrack;
            float[][] values = SamplesToMovementCurveGenerator.GetValues(frameSamples, out long[] times);
            for (int dimension = 0; dimension < dimensionalTrack.internalTracks.Count && dimension < values[0].Length; dimension++)
            {
                MovementAnimationTrack internalTrack = dimensionalTrack.internalTracks[dimension];
                result.Add(internalTrack, GetMovementKeyframes(internalTrack, times, SelectDimension(values, dimension)));
            }
        }
        else if (track is MovementAnimationTrack)
        {
            float[][] values = SamplesToMovementCurveGenerator.GetValues(frameSamples, out long[] times);
            result.Add(track, GetMovementKeyframes(track as MovementAnimationTrack, times, values));
        }
        else if (track is OnOffAnimationTrack)
        {
            List<BotKeyframe> keyframes = new List<BotKeyframe>();
            bool? lastState = null;
            foreach (CurveGenerationSample sample in frameSamples)
            {
                OnOffDriverTarget onOff = sample.driverTarget as OnOffDriverTarget;
                if (onOff != null && onOff.on != lastState)
                {
                    keyframes.Add(new OnOffKeyframe(track, GetFrame(sample.timeInMS), onOff.on));
                    lastState = onOff.on;
                }
            }
            result.Add(track, keyframes);
        }
        else if (track is TriggerAnimationTrack)
        {
            List<BotKeyframe> keyframes = new List<BotKeyframe>();
            foreach (CurveGenerationSample sample in frameSamples)
            {
                if (sample.driverTarget is TriggerDriverTarget)
                {
                    keyframes.Add(new TriggerKeyframe(track, GetFrame(sample.timeInMS)));
                }
            }
            result.Add(track, keyframes);
        }
        return result;
    }

    private int GetFrame(long timeInMS)
    {
        return timeInMS.MSToFrame(track.parentClip.FPS);
    }

    /// <summary>
    /// One sample per frame, timed at the frame itself: the one taken nearest to the frame's
    /// time. A trigger anywhere in the frame wins over other samples of that frame.
    /// </summary>
    private List<CurveGenerationSample> GetOneSamplePerFrame()
    {
        List<CurveGenerationSample> perFrame = new List<CurveGenerationSample>();
        long bestDistance = 0;
        int lastFrame = int.MinValue;
        foreach (CurveGenerationSample sample in SamplesToMovementCurveGenerator.OrderSamples(samples))
        {
            int frame = GetFrame(sample.timeInMS);
            if (frame < 0)
            {
                continue;
            }
            long frameTime = frame.FrameToMS(track.parentClip.FPS);
            long distance = System.Math.Abs(sample.timeInMS - frameTime);
            CurveGenerationSample frameSample = new CurveGenerationSample(frameTime, sample.driverTarget);
            if (frame == lastFrame)
            {
                CurveGenerationSample kept = perFrame[perFrame.Count - 1];
                bool keptTrigger = kept.driverTarget is TriggerDriverTarget;
                if (!keptTrigger && (sample.driverTarget is TriggerDriverTarget || distance <= bestDistance))
                {
                    perFrame[perFrame.Count - 1] = frameSample;
                    bestDistance = distance;
                }
            }
            else
            {
                perFrame.Add(frameSample);
                bestDistance = distance;
                lastFrame = frame;
            }
        }
        return perFrame;
    }

    private static float[][] SelectDimension(float[][] values, int dimension)
    {
        float[][] selected = new float[values.Length][];
        for (int i = 0; i < values.Length; i++)
        {
            selected[i] = new float[] { values[i][dimension] };
        }
        return selected;
    }

    /// <summary>
    /// A keyframe at each end of every fitted segment; the segment handles become the keyframes'
    /// tangents, so the keyed curve retraces the fit.
    /// </summary>
    private List<BotKeyframe> GetMovementKeyframes(MovementAnimationTrack movementTrack, long[] times, float[][] values)
    {
        List<BotKeyframe> keyframes = new List<BotKeyframe>();
        List<SamplesToMovementCurveGenerator.FitSegment> segments = SamplesToMovementCurveGenerator.Fit(times, values, curveFitError);

        Point inTangent = new Point(0, 0);
        for (int i = 0; i <= segments.Count; i++)
        {
            bool last = i == segments.Count;
            int sampleIndex = last ? segments[i - 1].endIndex : segments[i].startIndex;
            if (last && segments[i - 1].endIndex == segments[i - 1].startIndex)
            {
                break;
            }

            Point outTangent = new Point(0, 0);
            Point nextInTangent = null;
            if (!last)
            {
                BezierCurve bezier = segments[i].ToBezier(times, values, 0);
                outTangent = bezier.StartControl;
                nextInTangent = bezier.EndControl;
            }

            MovementKeyframe keyframe = new MovementKeyframe(movementTrack, GetFrame(times[sampleIndex]), values[sampleIndex][0], movementTrack.unbound)
            {
                HandleType = MovementKeyframe.KeyframeHandleType.Broken,
                InTangent = inTangent,
                OutTangent = outTangent
            };
            keyframes.Add(keyframe);
            inTangent = nextInTangent;
        }
        return keyframes;
    }
}
