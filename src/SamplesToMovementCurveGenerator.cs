using CalveVan;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Fits movement curves through driver targets sampled over time. Movement and dimensional
/// targets become bezier segments, split wherever a segment would stray from the samples by more
/// than the allowed error; on/off targets become a switch at each change and triggers one curve
/// per sample.
/// </summary>
public class SamplesToMovementCurveGenerator
{
    private readonly List<CurveGenerationSample> samples;

    public SamplesToMovementCurveGenerator(List<CurveGenerationSample> samples)
    {
        this.samples = samples ?? new List<CurveGenerationSample>();
    }

    /// <summary>
    /// The curves, in time order, driven by the driver of the samples' targets and carrying that
    /// driver's own hardware effectors.
    /// </summary>
    public List<IMovementCurve> ConvertSamplesToCurves(float maxError)
    {
        List<IMovementCurve> curves = new List<IMovementCurve>();
        List<CurveGenerationSample> ordered = OrderSamples(samples);
        if (ordered.Count == 0)
        {
            return curves;
        }

        IAnimatableDriverTarget firstTarget = ordered[0].driverTarget;
        IAnimatableDriver driver = firstTarget.GetAnimatableDriver();
        List<IHardwareEffector> effectors = driver != null ? driver.GetHardwareEffectors(false) : new List<IHardwareEffector>();

        if (firstTarget is MovementDriverTarget || firstTarget is DimensionalMovementDriverTarget)
        {
            bool dimensional = firstTarget is DimensionalMovementDriverTarget;
            long[] times;
            float[][] values = GetValues(ordered, out times);
            foreach (FitSegment segment in Fit(times, values, maxError))
            {
                List<BezierCurve> beziers = new List<BezierCurve>();
                for (int dimension = 0; dimension < values[0].Length; dimension++)
                {
                    beziers.Add(segment.ToBezier(times, values, dimension));
                }
                if (dimensional)
                {
                    curves.Add(new DimensionalCurvedDriverMovementCurve(driver, beziers, new List<IHardwareEffector>(effectors)));
                }
                else
                {
                    curves.Add(new CurvedDriverMovementCurve(driver, beziers[0], new List<IHardwareEffector>(effectors)));
                }
            }
        }
        else if (firstTarget is OnOffDriverTarget)
        {
            bool? lastState = null;
            foreach (CurveGenerationSample sample in ordered)
            {
                OnOffDriverTarget onOff = sample.driverTarget as OnOffDriverTarget;
                if (onOff != null && onOff.on != lastState)
                {
                    curves.Add(new OnOffEffectorMovementCurve(driver, onOff.on, sample.timeInMS, new List<IHardwareEffector>(effectors)));
                    lastState = onOff.on;
                }
            }
        }
        else if (firstTarget is TriggerDriverTarget)
        {
            foreach (CurveGenerationSample sample in ordered)
            {
                if (sample.driverTarget is TriggerDriverTarget)
                {
                    curves.Add(new TriggerEffectorMovementCurve(driver, sample.timeInMS, new List<IHardwareEffector>(effectors)));
                }
            }
        }
        return curves;
    }

    /// <summary>
    /// Samples with a target, in time order; of several at one time the last taken is kept.
    /// </summary>
    public static List<CurveGenerationSample> OrderSamples(List<CurveGenerationSample> samples)
    {
        List<CurveGenerationSample> ordered = new List<CurveGenerationSample>();
        foreach (CurveGenerationSample sample in samples.Where(s => s != null && s.driverTarget != null).OrderBy(s => s.timeInMS))
        {
            if (ordered.Count > 0 && ordered[ordered.Count - 1].timeInMS == sample.timeInMS)
            {
                ordered[ordered.Count - 1] = sample;
            }
            else
            {
                ordered.Add(sample);
            }
        }
        return ordered;
    }

    /// <summary>
    /// The movement of each sample, one entry per dimension (a single one for movement targets).
    /// Missing dimensions read 0.
    /// </summary>
    public static float[][] GetValues(List<CurveGenerationSample> ordered, out long[] times)
    {
        times = new long[ordered.Count];
        float[][] values = new float[ordered.Count][];
        int dimensions = 1;
        DimensionalMovementDriverTarget firstDimensional = ordered[0].driverTarget as DimensionalMovementDriverTarget;
        if (firstDimensional != null)
        {
            dimensions = firstDimensional.targetMovements.Count;
        }
        for (int i = 0; i < ordered.Count; i++)
        {
            times[i] = ordered[i].timeInMS;
            values[i] = new float[dimensions];
            IAnimatableDriverTarget target = ordered[i].driverTarget;
            if (target is MovementDriverTarget)
            {
                values[i][0] = (target as MovementDriverTarget).targetMovement;
            }
            else if (target is DimensionalMovementDriverTarget)
            {
                List<MovementDriverTarget> movements = (target as DimensionalMovementDriverTarget).targetMovements;
                for (int d = 0; d < dimensions && d < movements.Count; d++)
                {
                    values[i][d] = movements[d].targetMovement;
                }
            }
        }
        return values;
    }

    /// <summary>
    /// One fitted span of samples, from startIndex to endIndex, with the handle heights of every
    /// dimension. The handles sit a third of the span in from each end, so time runs evenly along
    /// the curve.
    /// </summary>
    public class FitSegment
    {
        public int startIndex;
        public int endIndex;
        public float[] startHandles;
        public float[] endHandles;

        public BezierCurve ToBezier(long[] times, float[][] values, int dimension)
        {
            long startTime = times[startIndex];
            long endTime = times[endIndex];
            long handleX = (long)Math.Round((endTime - startTime) / 3.0);
            return new BezierCurve(
                new Point(startTime, values[startIndex][dimension]),
                new Point(handleX, startHandles[dimension]),
                new Point(endTime, values[endIndex][dimension]),
                new Point(-handleX, endHandles[dimension]));
        }
    }

    /// <summary>
    /// Splits the samples into as few segments as keep every sample within maxError of its
    /// segment (in every dimension). Each segment is a least-squares cubic through its end
    /// samples; a segment that misses is split at its worst sample. Times must be increasing.
    /// </summary>
    public static List<FitSegment> Fit(long[] times, float[][] values, float maxError)
    {
        List<FitSegment> result = new List<FitSegment>();
        if (times.Length == 0)
        {
            return result;
        }
        if (times.Length == 1)
        {
            int dims = values[0].Length;
            result.Add(new FitSegment { startIndex = 0, endIndex = 0, startHandles = new float[dims], endHandles = new float[dims] });
            return result;
        }

        // Spans still to fit, latest on the bottom so segments come out in time order.
        Stack<(int, int)> pending = new Stack<(int, int)>();
        pending.Push((0, times.Length - 1));
        while (pending.Count > 0)
        {
            (int start, int end) = pending.Pop();
            FitSegment segment = FitSpan(times, values, start, end, out int worstIndex, out float worstError);
            if (worstError <= maxError || end - start < 2 || worstIndex <= start || worstIndex >= end)
            {
                result.Add(segment);
            }
            else
            {
                pending.Push((worstIndex, end));
                pending.Push((start, worstIndex));
            }
        }
        return result;
    }

    private static FitSegment FitSpan(long[] times, float[][] values, int start, int end, out int worstIndex, out float worstError)
    {
        int dims = values[start].Length;
        FitSegment segment = new FitSegment { startIndex = start, endIndex = end, startHandles = new float[dims], endHandles = new float[dims] };
        double span = times[end] - times[start];

        // With the ends fixed, the curve's height is linear in the two handle heights a and b:
        // y(u) = y0 (B0 + B1) + y3 (B2 + B3) + a B1 + b B2, so they are solved by least squares.
        double s11 = 0, s12 = 0, s22 = 0;
        double[] r1 = new double[dims];
        double[] r2 = new double[dims];
        for (int i = start + 1; i < end; i++)
        {
            double u = span > 0 ? (times[i] - times[start]) / span : 0;
            Basis(u, out double b0, out double b1, out double b2, out double b3);
            s11 += b1 * b1;
            s12 += b1 * b2;
            s22 += b2 * b2;
            for (int d = 0; d < dims; d++)
            {
                double residual = values[i][d] - (values[start][d] * (b0 + b1) + values[end][d] * (b2 + b3));
                r1[d] += b1 * residual;
                r2[d] += b2 * residual;
            }
        }

        double determinant = s11 * s22 - s12 * s12;
        for (int d = 0; d < dims; d++)
        {
            if (Math.Abs(determinant) > 1e-12)
            {
                segment.startHandles[d] = (float)((r1[d] * s22 - r2[d] * s12) / determinant);
                segment.endHandles[d] = (float)((s11 * r2[d] - s12 * r1[d]) / determinant);
            }
            else
            {
                // Too few samples to place the handles: a straight line between the ends.
                float rise = values[end][d] - values[start][d];
                segment.startHandles[d] = rise / 3f;
                segment.endHandles[d] = -rise / 3f;
            }
        }

        worstIndex = start;
        worstError = 0;
        for (int i = start + 1; i < end; i++)
        {
            double u = span > 0 ? (times[i] - times[start]) / span : 0;
            Basis(u, out double b0, out double b1, out double b2, out double b3);
            for (int d = 0; d < dims; d++)
            {
                double y = values[start][d] * (b0 + b1) + values[end][d] * (b2 + b3) + segment.startHandles[d] * b1 + segment.endHandles[d] * b2;
                float error = (float)Math.Abs(y - values[i][d]);
                if (error > worstError)
                {
                    worstError = error;
                    worstIndex = i;
                }
            }
        }
        return segment;
    }

    private static void Basis(double u, out double b0, out double b1, out double b2, out double b3)
    {
        double v = 1 - u;
        b0 = v * v * v;
        b1 = 3 * v * v * u;
        b2 = 3 * v * u * u;
        b3 = u * u * u;
    }
}
