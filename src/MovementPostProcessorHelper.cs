using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CalveVan;

public static class MovementPostProcessorHelper
{
    /// <summary>
    /// Runs a movement post-process, attempting to generate a set of new follower movement curves for
    /// the given initial leader and follower curves by executing a given post-process function.
    /// </summary>
    /// <param name="postProcessor">The current post-processor we are evaluating a curve for.</param>
    /// <param name="followerCurves">The target curve for a post-processor's follower.</param>
    /// <param name="leaderCurves">The movement curves on the leader being used in combination with the follower curves.</param>
    /// <param name="postProcessFunction">A function for calculating the new follower curve values given a leader and follower curve.</param>
    /// <param name="getMissingCurveTarget">A function for calculating the targets for a curve being called with no related curve from the other driver.</param>
    /// <param name="curveFitError">How much error to allow when sampling and refitting the given follower curves.</param>
    /// <param name="samplesPerSecond">The number of samples to generate for each second of movement.</param>
    public static List<IMovementCurve> ExecutePostProcess(
        IMovementPostProcessor postProcessor,
        List<IMovementCurve> followerCurves,
        List<IMovementCurve> leaderCurves,
        Func<IAnimatableDriverTarget, IAnimatableDriverTarget, IAnimatableDriverTarget> postProcessFunction,
        Func<IAnimatableDriver, long, IAnimatableDriverTarget> getMissingCurveTarget = null,
        float curveFitError = 0.01f,
        int samplesPerSecond = 60)
    {
        // If the post-processor is non-executable (e.g., missing motors or configuration), bail out early.
        if (!postProcessor.Executable)
        {
            Debug.LogWarning(postProcessor.GetType().Name + " is not executable (missing or invalid Motor?).");
            return followerCurves;
        }

        // Sanity Check
        if (followerCurves.Count == 0 && leaderCurves.Count == 0)
        {
            return followerCurves;
        }

        // If a custom target fetcher is not provided, fall back to the driver's current target.
        if (getMissingCurveTarget == null)
        {
            // The default ignores the time and uses the driver's current target.
            getMissingCurveTarget = (driver, timeInMS) => driver.GetCurrentTarget();
        }

        // Ensure the curves from each driver are ordered by start time so we can pair them correctly
        followerCurves = followerCurves.OrderBy(curve => curve.GetStartTimeInMS()).ToList();
        leaderCurves = leaderCurves.OrderBy(curve => curve.GetStartTimeInMS()).ToList();

        // Determine the start and end times for the post-process so that we cover the full range of both
        // curve sets, then fill in any gaps in the movement curve sets for that range.
        long firstCurveStartTime = followerCurves.Count > 0
            ? followerCurves.First().GetStartTimeInMS()
            : leaderCurves.First().GetStartTimeInMS();

        long secondCurveStartTime = leaderCurves.Count > 0
            ? leaderCurves.First().GetStartTimeInMS()
            : followerCurves.First().GetStartTimeInMS();

        long firstCurveEndTime = followerCurves.Count > 0
            ? GetCurveEndTime(followerCurves.Last())
            : GetCurveEndTime(leaderCurves.Last());

        long secondCurveEndTime = leaderCurves.Count > 0
            ? GetCurveEndTime(leaderCurves.Last())
            : GetCurveEndTime(followerCurves.Last());

        // The process range is the union of both curve sets, and both are padded to cover it.
        // Example: follower 100–500 and leader 0–300 give a range of 0–500.
        long processStartTime = Math.Min(firstCurveStartTime, secondCurveStartTime);
        long processEndTime = Math.Max(firstCurveEndTime, secondCurveEndTime);

        FillCurveCoverageGaps(followerCurves, postProcessor.Follower.GetAnimatableDriver(),
            processStartTime, processEndTime, getMissingCurveTarget);
        FillCurveCoverageGaps(leaderCurves, postProcessor.Leader.GetAnimatableDriver(),
            processStartTime, processEndTime, getMissingCurveTarget);

        // Filling gaps always leaves at least one curve in each set when the range is valid, so
        // this guards only the case where the start time is after the end time.
        if (followerCurves.Count == 0 || leaderCurves.Count == 0)
        {
            return new List<IMovementCurve>();
        }

        // Pair the follower and leader curves so that each follower curve has 1+ leader curves it aligns to
        List<FollowerLeaderCurveData> curvePairs = PairFollowerAndLeaderCurves(followerCurves, leaderCurves);

        // Generate the post-process result samples by executing the post-process function at the requested sample rate
        List<CurveGenerationSample> postProcessedSamples = new List<CurveGenerationSample>();

        // Start from the earliest curve start time across both curve sets
        long firstCurveStartOffset = followerCurves.Min(fc => fc.GetStartTimeInMS());
        long secondCurveStartOffset = leaderCurves.Min(lc => lc.GetStartTimeInMS());
        long loopSampleStartTimeInMS = Math.Min(firstCurveStartOffset, secondCurveStartOffset);

        // Remember the last follower target that was sampled
        IAnimatableDriverTarget lastFollowerTarget = null;

        // The sample time carries over between pairs and is never reset, so each time is sampled
        // once across consecutive follower curves.
        foreach (FollowerLeaderCurveData curvePair in curvePairs)
        {
            // iterate until we reach the end of the follower's curve
            long loopEndOffset = curvePair.followerCurve.GetStartTimeInMS() +
                                curvePair.followerCurve.GetDurrationInMS();
            while (loopSampleStartTimeInMS <= loopEndOffset)
            {
                IAnimatableDriverTarget followerDriverTarget =
                    curvePair.followerCurve.GetDriverTargetForPlaybackTimeInMS(loopSampleStartTimeInMS);
                lastFollowerTarget = followerDriverTarget;

                IAnimatableDriverTarget leaderCurveDriverTarget =
                    FindLeaderTargetAtTime(curvePair.leaderCurves, loopSampleStartTimeInMS);

                if (leaderCurveDriverTarget == null)
                {
                    UnityEngine.Debug.LogError("Failed to match leader curve to follower in post-processing.");
                    throw new Exception("Unmatchable follower/leader curve sample.");
                }

                IAnimatableDriverTarget postProcessedFollowerTarget = postProcessFunction(
                    followerDriverTarget,
                    leaderCurveDriverTarget
                );

                postProcessedSamples.Add(
                    new CurveGenerationSample(loopSampleStartTimeInMS, postProcessedFollowerTarget)
                );

                // Increment forward by the sample step, clamping at the curve end
                long stepMs = 1000 / samplesPerSecond;
                // The final step is clamped so the exact end time is always sampled. Example: at
                // 490 with end 500, the next sample is 500, not 506.
                if (loopSampleStartTimeInMS < loopEndOffset &&
                    loopSampleStartTimeInMS + stepMs > loopEndOffset)
                {
                    loopSampleStartTimeInMS = loopEndOffset;
                }
                else
                {
                    loopSampleStartTimeInMS += stepMs;
                }
            }
        }

        // No samples were generated
        if (postProcessedSamples.Count == 0)
        {
            return new List<IMovementCurve>();
        }

        // Only a single sample was generated
        if (postProcessedSamples.Count == 1)
        {
            return SingleSampleToCurves(
                postProcessedSamples,
                lastFollowerTarget,
                followerCurves[0]
            );
        }

        // Given the sampled data, attempt to refit the post-process results into a real movement curve data set
        var curveGenerator = new SamplesToMovementCurveGenerator(postProcessedSamples);
        List<IMovementCurve> postProcessedCurves = curveGenerator.ConvertSamplesToCurves(curveFitError);

        // End Result
        return TrimAndRebuildCurves(followerCurves, postProcessedCurves);
    }

    /// <summary>
    /// Link all follower curves to 1+ Leader curves by ensuring that all time covered by 2+ curves are paired
    /// to a follower, and pointing out any leader curves that override a follower curve.
    /// </summary>
    /// <param name="followerCurves">A mixture of all curves that apply to the follower.</param>
    /// <param name="leaderCurves">A mixture of all curves that apply to the leader.</param>
    /// <returns>A list of curve pairings, where each curve pairing consist of a single follower curve and 1+ leader curves.</returns>
    private static List<FollowerLeaderCurveData> PairFollowerAndLeaderCurves(
        List<IMovementCurve> followerCurves,
        List<IMovementCurve> leaderCurves)
    {
        List<FollowerLeaderCurveData> followerLeaderCurvePairings = new List<FollowerLeaderCurveData>();

        // all values are pre-sorted, so we can just loop and modify them as we go
        int curveIndex = 0;
        foreach (IMovementCurve followerCurve in followerCurves)
        {
            FollowerLeaderCurveData followerLeaderCurvePairing = new FollowerLeaderCurveData
            {
                followerCurve = followerCurve,
                leaderCurves = new List<IMovementCurve>()
            };
            long followerCurveStartTime = followerCurve.GetStartTimeInMS();
            long followerCurveEndTime = followerCurveStartTime + followerCurve.GetDurrationInMS();

            long lastLeaderEndTimeForFollowerTimeline = followerCurveStartTime;
            // Each follower curve gets at least one leader curve even when it has zero duration. A
            // leader curve that runs past the follower's end is trimmed and not consumed, so the
            // next follower curve reuses it.
            while (lastLeaderEndTimeForFollowerTimeline < followerCurveEndTime ||
                (followerLeaderCurvePairing.leaderCurves.Count == 0))
            {
                if (curveIndex >= leaderCurves.Count)
                {
                    Debug.LogError("Leader curves ran out before we could pair them all.");
                    break;
                }
                IMovementCurve leaderMovementCurve = leaderCurves[curveIndex];
                long leaderCurveStartTime = leaderMovementCurve.GetStartTimeInMS();
                long leaderCurveEndTime = leaderCurveStartTime + leaderMovementCurve.GetDurrationInMS();

                // Trim the leader curve if it starts before we do or end after we do, this is common
                if (leaderCurveStartTime <= lastLeaderEndTimeForFollowerTimeline ||
                    leaderCurveEndTime > followerCurveEndTime)
                {
                    leaderMovementCurve = leaderMovementCurve.Clone();
                    if (leaderCurveEndTime > followerCurveEndTime)
                    {
                        leaderMovementCurve.Trim(lastLeaderEndTimeForFollowerTimeline, followerCurveEndTime, false);
                    }
                }

                if (leaderCurveEndTime <= followerCurveEndTime)
                {
                    curveIndex++;
                }
                lastLeaderEndTimeForFollowerTimeline = leaderCurveEndTime;
                followerLeaderCurvePairing.leaderCurves.Add(leaderMovementCurve);
            }
            followerLeaderCurvePairings.Add(followerLeaderCurvePairing);
        }
        return followerLeaderCurvePairings;
    }

    private static IAnimatableDriverTarget FindLeaderTargetAtTime(List<IMovementCurve> leaderCurves, long timeInMs)
    {
        foreach (IMovementCurve currentLeaderCurve in leaderCurves)
        {
            long currentLeaderStartTime = currentLeaderCurve.GetStartTimeInMS();
            long currentLeaderEndTime = currentLeaderStartTime + currentLeaderCurve.GetDurrationInMS();
            // Both ends are inclusive, so at a boundary time the earlier curve wins.
            if (currentLeaderStartTime <= timeInMs
            && currentLeaderEndTime >= timeInMs)
            {
                return currentLeaderCurve.GetDriverTargetForPlaybackTimeInMS(timeInMs);
            }
        }
        return null;
    }

    // pads the curve set with flat holds of the first and last value so it covers the
    // full time range of the post-process
    private static void FillCurveCoverageGaps(
        List<IMovementCurve> curves,
        IAnimatableDriver driver,
        long processStartTime,
        long processEndTime,
        Func<IAnimatableDriver, long, IAnimatableDriverTarget> getMissingCurveTarget)
    {
        if (processStartTime > processEndTime)
        {
            return;
        }

        // if theres no curve at all, create a simple flat curve for the full duration of the post-process
        if (curves.Count == 0)
        {
            IAnimatableDriverTarget defaultTarget = getMissingCurveTarget(driver, processStartTime);
            curves.Add(CreateFlatHoldCurve(driver, driver.GetHardwareEffectors(false), processStartTime, processEndTime, defaultTarget));
            return;
        }

        // Pad the front of the timeline
        IMovementCurve firstCurve = curves.First();
        if (firstCurve.GetStartTimeInMS() > processStartTime)
        {
            curves.Insert(0, CreateFlatHoldCurve(driver, firstCurve.GetHardwareEffectors(), processStartTime, firstCurve.GetStartTimeInMS(), firstCurve.GetDriverTargetForPlaybackTimeInMS(firstCurve.GetStartTimeInMS())));
        }

        // Pad the end of the timeline
        IMovementCurve lastCurve = curves.Last();
        long lastCurveEndTime = GetCurveEndTime(lastCurve);
        if (lastCurveEndTime < processEndTime)
        {
            curves.Add(CreateFlatHoldCurve(driver, lastCurve.GetHardwareEffectors(), lastCurveEndTime, processEndTime, lastCurve.GetDriverTargetForPlaybackTimeInMS(lastCurveEndTime)));
        }
    }

    // hold the posistion with a flat line during full durration
    private static IMovementCurve CreateFlatHoldCurve(IAnimatableDriver driver, List<IHardwareEffector> hardwareEffectors, long startTimeInMS, long endTimeInMS, IAnimatableDriverTarget target)
    {
        float movementAmount = 0f;
        if (target is MovementDriverTarget)
            movementAmount = (target as MovementDriverTarget).targetMovement;

        BezierCurve bezierCurve = new BezierCurve(new CalveVan.Point(startTimeInMS, movementAmount), new CalveVan.Point(endTimeInMS, movementAmount));
        return new CurvedDriverMovementCurve(driver, bezierCurve, hardwareEffectors);
    }

    private static long GetCurveEndTime(IMovementCurve curve)
    {
        return curve.GetStartTimeInMS() + curve.GetDurrationInMS();
    }

    /// <summary>
    /// Handling for converting a single point post-process into a set of movement curves.
    ///
    /// The general idea is just 'one sample means hold the position', which makes sense with how drivers
    /// are default handled when not being modified.
    ///
    /// This approach simulates a sustained value by creating a degenerate Bezier curve with identical control points,
    /// keeping the original follower driver and hardware effector configuration.
    /// </summary>
    /// <param name="samples">A collection of target movements across a given duration, we only handle the first sample here.</param>
    /// <param name="rawFollowerTarget">The unprocessed follower target for the sample.</param>
    /// <param name="originalFollowerCurve">The unchanged follower curve we pulled the hardware and driver data from to build the new curve from.</param>
    /// <returns>A single curve in a list meaning a hardware hold.</returns>
    private static List<IMovementCurve> SingleSampleToCurves(
        List<CurveGenerationSample> samples,
        IAnimatableDriverTarget rawFollowerTarget,
        IMovementCurve originalFollowerCurve)
    {
        float currentMovementAmount = (rawFollowerTarget as MovementDriverTarget)?.targetMovement ?? 0f;
        long startTimeInMS = samples[0].timeInMS;
        // Start and end points are the same, so the curve has zero duration at the sample time.
        BezierCurve currentCurve = new BezierCurve(new Point(startTimeInMS, currentMovementAmount), new Point(startTimeInMS, currentMovementAmount));
        CurvedDriverMovementCurve toReturnRaw = new CurvedDriverMovementCurve(originalFollowerCurve.GetAnimatableDriver(), currentCurve, originalFollowerCurve.GetHardwareEffectors());

        float movementAmount = (samples[0].driverTarget as MovementDriverTarget)?.targetMovement ?? 0f;
        BezierCurve bezierCurve = new BezierCurve(new Point(startTimeInMS, movementAmount), new Point(startTimeInMS, movementAmount));
        CurvedDriverMovementCurve toReturnPost = new CurvedDriverMovementCurve(originalFollowerCurve.GetAnimatableDriver(), bezierCurve, originalFollowerCurve.GetHardwareEffectors());

        return new List<IMovementCurve>() { new PostProcessedMovementCurve(toReturnRaw, toReturnPost) };
    }

    /// <summary>
    /// Each generated curve is split at the follower curve boundaries. Each piece is paired with
    /// the matching trimmed source follower curve, so processed output and raw input stay aligned
    /// in time.
    /// </summary>
    private static List<IMovementCurve> TrimAndRebuildCurves(
        List<IMovementCurve> followerCurves,
        List<IMovementCurve> postProcessedCurves)
    {
        List<IMovementCurve> toReturn = new List<IMovementCurve>();

        int sourceCurveIndex = 0;
        foreach (IMovementCurve generatedCurve in postProcessedCurves)
        {
            IMovementCurve clonedGeneratedCurve = generatedCurve.Clone();

            long generatedStartTime = generatedCurve.GetStartTimeInMS();
            long generatedEndTime = generatedStartTime + generatedCurve.GetDurrationInMS();
            long processCurveTime = generatedStartTime;
            bool processingCurveIsComplete = false;

            // process all source curves until out of curves or this one is done
            while (!processingCurveIsComplete && processCurveTime <= generatedEndTime)
            {
                if (sourceCurveIndex >= followerCurves.Count)
                    break;

                // make sure we use a curve for the processing time
                IMovementCurve sourceFollowerCurve = followerCurves[sourceCurveIndex];
                long undoFollowerCurveTime = sourceFollowerCurve.GetStartTimeInMS();
                long undoFollowerCurveEnd = undoFollowerCurveTime + sourceFollowerCurve.GetDurrationInMS();
                // Skips source follower curves that end before the generated curve starts.
                while (undoFollowerCurveEnd < generatedStartTime)
                {
                    sourceCurveIndex++;
                    if (sourceCurveIndex >= followerCurves.Count)
                        break;

                    sourceFollowerCurve = followerCurves[sourceCurveIndex];
                    undoFollowerCurveTime = sourceFollowerCurve.GetStartTimeInMS();
                    undoFollowerCurveEnd = undoFollowerCurveTime + sourceFollowerCurve.GetDurrationInMS();
                }
                if (sourceCurveIndex >= followerCurves.Count)
                    break;

                // trim source curve if it starts too early or ends too late
                if (undoFollowerCurveTime < processCurveTime ||
                    undoFollowerCurveEnd > generatedEndTime)
                {
                    sourceFollowerCurve = sourceFollowerCurve.Clone();
                    sourceFollowerCurve.Trim(processCurveTime, generatedEndTime, false);
                    if (undoFollowerCurveEnd > generatedEndTime)
                    {
                        undoFollowerCurveEnd = generatedEndTime;
                    }
                }

                // The piece ends where its follower curve ends, so the pieces do not overlap.
                if (undoFollowerCurveEnd < generatedEndTime)
                {
                    clonedGeneratedCurve.Trim(processCurveTime, undoFollowerCurveEnd, false);
                }

                toReturn.Add(new PostProcessedMovementCurve(sourceFollowerCurve, clonedGeneratedCurve));
                processCurveTime = undoFollowerCurveEnd;
                processingCurveIsComplete = processCurveTime >= generatedEndTime;

                // if the generated curve continues past this follower curve, move to the next follower curve
                if (processCurveTime < generatedEndTime)
                {
                    sourceCurveIndex++;
                    if (sourceCurveIndex < followerCurves.Count)
                    {
                        // A fresh clone is needed because the earlier piece was already added to
                        // the results.
                        clonedGeneratedCurve = generatedCurve.Clone(); // when needing a second split we cant be destructive to the pre-trimmed result
                        clonedGeneratedCurve.Trim(processCurveTime, generatedEndTime, false);
                    }
                }
            }
        }

        return toReturn;
    }

    private class FollowerLeaderCurveData
    {
        public IMovementCurve followerCurve;
        public List<IMovementCurve> leaderCurves;
    }
}
