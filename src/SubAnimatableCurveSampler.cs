using System.Collections.Generic;

/// <summary>
/// Turns a movement curve of a driver that moves other animatables (a pose blend or mixer) into
/// curves for each of those animatables: the curve is sampled over its span, each sample expanded
/// into the sub-animatables' targets, and their samples fitted into curves again.
/// </summary>
public class SubAnimatableCurveSampler
{
    public const int SAMPLES_PER_SECOND = 60;
    public const float CURVE_FIT_ERROR = 0.005f;

    private readonly IAnimatableDriver driver;
    private readonly IMovementCurve movementCurve;

    public SubAnimatableCurveSampler(IAnimatableDriver driver, IMovementCurve movementCurve)
    {
        this.driver = driver;
        this.movementCurve = movementCurve;
    }

    /// <summary>
    /// Curves for every sub-animatable (siblings and sub-animatables of sub-animatables
    /// included), each carrying its own driver's hardware effectors.
    /// </summary>
    public List<IMovementCurve> GetSampledCurvesForMovementCurve()
    {
        Dictionary<IAnimatableDriver, List<CurveGenerationSample>> samplesPerDriver = new Dictionary<IAnimatableDriver, List<CurveGenerationSample>>();
        List<IAnimatableDriver> driverOrder = new List<IAnimatableDriver>();

        long startTime = movementCurve.GetStartTimeInMS();
        long endTime = startTime + movementCurve.GetDurrationInMS();
        long step = 1000 / SAMPLES_PER_SECOND;

        long time = startTime;
        while (true)
        {
            IAnimatableDriverTarget target = movementCurve.GetDriverTargetForPlaybackTimeInMS(time);
            if (target != null)
            {
                HashSet<IAnimatableDriver> sampledThisTime = new HashSet<IAnimatableDriver>();
                foreach (IAnimatableDriverTarget subTarget in driver.GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(target, true))
                {
                    IAnimatableDriver subDriver = subTarget?.GetAnimatableDriver();
                    // One target per sub-animatable and time; the first given is used.
                    if (subDriver == null || !sampledThisTime.Add(subDriver))
                    {
                        continue;
                    }
                    if (!samplesPerDriver.ContainsKey(subDriver))
                    {
                        samplesPerDriver.Add(subDriver, new List<CurveGenerationSample>());
                        driverOrder.Add(subDriver);
                    }
                    samplesPerDriver[subDriver].Add(new CurveGenerationSample(time, subTarget));
                }
            }

            if (time >= endTime)
            {
                break;
            }
            // The last step is shortened so the end of the curve is always sampled.
            time = System.Math.Min(time + step, endTime);
        }

        List<IMovementCurve> curves = new List<IMovementCurve>();
        foreach (IAnimatableDriver subDriver in driverOrder)
        {
            SamplesToMovementCurveGenerator generator = new SamplesToMovementCurveGenerator(samplesPerDriver[subDriver]);
            curves.AddRange(generator.ConvertSamplesToCurves(CURVE_FIT_ERROR));
        }
        return curves;
    }
}
