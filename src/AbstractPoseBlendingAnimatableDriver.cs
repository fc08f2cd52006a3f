/*
 * Computes driver targets for an animatable that has no hardware of its own and instead mixes
 * stored target poses onto the animatables those poses contain. For each posed animatable, the
 * subclass supplies the poses that include it and a weight per pose. InterpolateWeightedPoseBlends
 * turns each pose into a target for that animatable and for everything beneath it, optionally adds
 * the animatable's home target, and weight-averages everything per animatable. Speed, effector and
 * hardware-report queries are answered by delegating to those sub-animatables. The expressed
 * target is kept only as state that GetCurrentTarget clones back out.
 */
using System.Collections.Generic;
using UnityEngine;
using CalveVan;
using System.Linq;

public abstract class AbstractPoseBlendingAnimatableDriver : IAnimatableDriver
{
    /// <summary>
    /// Subclass supplies the animatables touched by any blended pose; every walk in this class
    /// starts from this list.
    /// </summary>
    protected abstract List<IAnimatable> GetAllPosedAnimatables();
    public abstract IAnimatableDriverTarget GetHomeTarget();
    /// <summary>
    /// The returned order must match the order used when weights are read, because weights are
    /// paired with poses by index.
    /// </summary>
    protected abstract List<TargetPose> GetTargetPosesesWithAnimatable(IAnimatable animatable);
    public abstract Dictionary<TargetPose, float> GetWeightsOfTargetPosesForDriverTarget(DimensionalMovementDriverTarget driverTarget, IAnimatable animatableToFilterAgaisnt = null);
    /// <summary>
    /// When true, the animatable's home target takes part in the mix; see
    /// InterpolateWeightedPoseBlends for the two ways that happens.
    /// </summary>
    protected abstract bool BlendAgainstHome();

    protected IAnimatable animatable;
    /// <summary>
    /// Stored through ExpressTarget and ClearExpressedTarget, and handed back only as a clone by
    /// GetCurrentTarget.
    /// </summary>
    protected DimensionalMovementDriverTarget lastExpressedTarget;

    protected AbstractPoseBlendingAnimatableDriver(IAnimatable animatable)
    {
        this.animatable = animatable;
    }

    #region State

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        return lastExpressedTarget.Clone();
    }

    /// <summary>
    /// Resets to the subclass home target; a home target that is not dimensional leaves the field
    /// null because of the as-cast.
    /// </summary>
    public void ClearExpressedTarget()
    {
        lastExpressedTarget = (GetHomeTarget() as DimensionalMovementDriverTarget);
    }

    /// <summary>
    /// A target that is not a DimensionalMovementDriverTarget becomes null through the as-cast
    /// rather than throwing.
    /// </summary>
    public virtual void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        lastExpressedTarget = driverTarget as DimensionalMovementDriverTarget;
    }
    #endregion

    #region Kinematics
    public long? GetMaximumSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return GetSpeedOfMove(startTarget, endTarget, false);
    }

    public long? GetJogSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        return GetSpeedOfMove(startTarget, endTarget, true);
    }

    #region Sub-Animatables
    /// <summary>
    /// Each posed animatable is added, and with recursive set its own sub-animatables follow right
    /// after it, depth first; includeSiblings is only passed down to the child drivers.
    /// </summary>
    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings, bool recursive)
    {
        var allSubanimatables = new List<IAnimatable>();
        var posedAnimatables = GetAllPosedAnimatables();
        foreach (var animatable in posedAnimatables)
        {
            allSubanimatables.Add(animatable);
            if (recursive)
            {
                allSubanimatables.AddRange(animatable.GetAnimatableDriver().GetAllSubAnimatables(includeSiblings, recursive));
            }
        }

        return allSubanimatables;
    }

    /// <summary>
    /// Speed is decided by the sub-animatables: both targets are expanded into per-animatable
    /// targets, and the longest reported time wins, so the slowest part sets the time of the whole
    /// move.
    /// </summary>
    protected long? GetSpeedOfMove(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget, bool isJog)
    {
        long? maxSpeed = null;
        //recursive, but this animatable is the only one with drivers
        var startTargetMap = GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(startTarget, true);
        var endTargetMap = GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(endTarget, true);

        var animatableToStartDriverTarget = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
        var animatableToEndDriverTarget = new Dictionary<IAnimatable, IAnimatableDriverTarget>();

        // Only the first target found for each animatable is kept, so later entries for the same
        // animatable are ignored.
        foreach (var driverTarget in startTargetMap)
        {
            if (!animatableToStartDriverTarget.ContainsKey(driverTarget.GetAnimatableDriver().GetAnimatable()))
            {
                animatableToStartDriverTarget.Add(driverTarget.GetAnimatableDriver().GetAnimatable(), driverTarget);
            }
        }
        foreach (var driverTarget in endTargetMap)
        {
            if (!animatableToEndDriverTarget.ContainsKey(driverTarget.GetAnimatableDriver().GetAnimatable()))
            {
                animatableToEndDriverTarget.Add(driverTarget.GetAnimatableDriver().GetAnimatable(), driverTarget);
            }
        }

        // Each start animatable is looked up in the end map as well, so both expansions are
        // expected to name the same animatables.
        foreach (var animatable in animatableToStartDriverTarget.Keys)
        {
            long? maxTime = null;
            if (isJog)
            {
                maxTime = animatable.GetAnimatableDriver().GetJogSpeedOfMoveInMS(animatableToStartDriverTarget[animatable], animatableToEndDriverTarget[animatable]);
            }
            else
            {
                maxTime = animatable.GetAnimatableDriver().GetMaximumSpeedOfMoveInMS(animatableToStartDriverTarget[animatable], animatableToEndDriverTarget[animatable]);
            }
            

            // A null from a child means it gives no time, and it is skipped; if no child reports a
            // time the result stays null.
            if (maxTime.HasValue)
            {
                // Keeps the larger value: times 120, 300 and 200 give 300.
                if (maxSpeed.HasValue && maxSpeed >= maxTime)
                {
                    continue;
                }
                maxSpeed = maxTime;
            }
        }
        return maxSpeed;
    }

    public IAnimatable GetAnimatable()
    {
        return this.animatable;
    }


    #endregion

    /// <summary>
    /// One zero-valued movement per total dimension of the animatable; the maximum target below is
    /// the same with 1.
    /// </summary>
    public IAnimatableDriverTarget GetMinimumTarget()
    {
        List<MovementDriverTarget> minMovementTargets = new List<MovementDriverTarget>();
        for (int i = 0; i < (animatable as IDimensionalAnimatable).GetNumberOfTotalDimensions(); ++i)
        {
            minMovementTargets.Add(new MovementDriverTarget(this, 0));
        }
        return new DimensionalMovementDriverTarget(this, minMovementTargets);
    }

    public IAnimatableDriverTarget GetMaximumTarget()
    {
        List<MovementDriverTarget> minMovementTargets = new List<MovementDriverTarget>();
        for (int i = 0; i < (animatable as IDimensionalAnimatable).GetNumberOfTotalDimensions(); ++i)
        {
            minMovementTargets.Add(new MovementDriverTarget(this, 1));
        }
        return new DimensionalMovementDriverTarget(this, minMovementTargets);
    }

    /// <summary>
    /// Non-dimensional curves are not handled and give an empty list.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        List<IMovementCurve> hardwareTimedMovementCurves = new List<IMovementCurve>();

        if (!(movementCurve is DimensionalCurvedDriverMovementCurve))
        {
            return hardwareTimedMovementCurves;
        }

        var curve = movementCurve as DimensionalCurvedDriverMovementCurve;


        //create a new curve with the same data
        var subbedBezierCurves = new List<BezierCurve>();
        // The bezier list is copied into a new list so the new curve bound to this driver does not
        // share the caller's list object.
        subbedBezierCurves.AddRange(curve.bezierCurves);

        var clonedCurve = new DimensionalCurvedDriverMovementCurve(this, subbedBezierCurves);

        hardwareTimedMovementCurves.Add(clonedCurve);

        if (includeSiblingsAndSubanimatables)
        {
            // The sampler turns the curve on this driver into curves for the sub-animatables,
            // which follow the reference curve in the result.
            SubAnimatableCurveSampler sampler = new SubAnimatableCurveSampler(this, clonedCurve);
            var subCurves = sampler.GetSampledCurvesForMovementCurve();
            hardwareTimedMovementCurves.AddRange(subCurves);
        }

        return hardwareTimedMovementCurves;
    }

    #region Hardware Effectors 

    /// <summary>
    /// Has no effectors of its own; with the flag set, the result is gathered from the full
    /// recursive sub-animatable tree, each of which also includes its own subs.
    /// </summary>
    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        List<IHardwareEffector> possibleEffectors = new List<IHardwareEffector>();

        if (includeSubAnimatableHardwareEffectors)
        {
            List<IAnimatable> subAnimatables = GetAllSubAnimatables(false, true);
            foreach (var sub in subAnimatables)
            {
                possibleEffectors.AddRange(sub.GetAnimatableDriver().GetHardwareEffectors(true));
            }
        }

        return possibleEffectors;
    }
    #endregion

    #region Siblings
    /// <summary>
    /// Has no siblings, so callers always get a new empty list.
    /// </summary>
    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }



    #endregion

    #region Target-->Variables

    /// <summary>
    /// For every posed animatable that appears in at least one pose, a weight array matching
    /// posesWithAnimatable index by index is built and handed to the interpolation, which appends
    /// one blended target per affected animatable to returnList.
    /// </summary>
    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        List<IAnimatableDriverTarget> returnList = new List<IAnimatableDriverTarget>();
        var driverTarget = thisAnimatableDriverTarget as DimensionalMovementDriverTarget;

        var posedAnimatables = GetAllPosedAnimatables();
        foreach (var animatable in posedAnimatables)
        {
            //poses that for blending act on this animatable, should be in the order they were added
            var posesWithAnimatable = GetTargetPosesesWithAnimatable(animatable);

            if (posesWithAnimatable.Count > 0)
            {
                float[] weights;

                //// Legacy functionality, when we had a pose blend where only one pose controlled the animatable, the animatable would 'max out', ignoring
                //// the rest of the pose blend settings. This gatekeeper re-creates that.
                if (posesWithAnimatable.Count == 1 && !BlendAgainstHome())
                {
                    weights = new float[] { 1 };
                }
                else
                {
                    // The weights are filtered against this animatable, so only poses containing
                    // it compete, and the dictionary is read back in posesWithAnimatable order.
                    var weightDictionary = GetWeightsOfTargetPosesForDriverTarget(driverTarget, animatable);

                    weights = new float[posesWithAnimatable.Count];
                    for (int i = 0; i < posesWithAnimatable.Count; ++i)
                    {
                        weights[i] = weightDictionary[posesWithAnimatable[i]];
                    }
                }

                InterpolateWeightedPoseBlends(posesWithAnimatable, weights, animatable, includeSiblings, returnList);
            }
        }

        return returnList;
    }

    /// <summary>
    /// Builds a map from each affected animatable to the candidate targets and their weights, then
    /// reduces each entry to one weighted average that is appended to resultListToModify.
    /// </summary>
    private void InterpolateWeightedPoseBlends(
        List<TargetPose> posesWithAnimatable,
        float[] weights,
        IAnimatable animatable,
        bool includeSiblings,
        List<IAnimatableDriverTarget> resultListToModify)
    {
        var animatableToPoseMap = new Dictionary<IAnimatable, Dictionary<IAnimatableDriverTarget, float>>();

        // Home blending happens here as an extra weighted target; in the other mode it happens per
        // pose further down.
        if (BlendAgainstHome() && !ProjectDefaults.Instance.defaults.useLegacyPoseMixerEvaluation)
        {
            float weight = 0;

            //find the pose which contributes the most to this target
            float highestSingleContributionWeight = 0;
            for (int i = 0; i < weights.Length; ++i)
            {
                if (weights[i] > highestSingleContributionWeight)
                {
                    highestSingleContributionWeight = weights[i];
                }
            }

            // Home gets whatever the strongest pose leaves: pose weights 0.3 and 0.6 give home 1 -
            // 0.6 = 0.4.
            weight = 1 - highestSingleContributionWeight;

            if (weight > 0) //don't add a home target that won't add anything
            {
                //make sure we have the list in the map
                if (!animatableToPoseMap.ContainsKey(animatable))
                {
                    animatableToPoseMap.Add(animatable, new Dictionary<IAnimatableDriverTarget, float>());
                }

                var hardwareTarget = animatable.GetAnimatableDriver().GetHomeTarget();
                animatableToPoseMap[animatable].Add(hardwareTarget, weight);

                //then any of it's sub-animatables
                var subAnimatableDriverTargets =
                    animatable.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(
                        hardwareTarget, includeSiblings);
                foreach (var subAnimatableDriverTarget in subAnimatableDriverTargets)
                {
                    if (!animatableToPoseMap.ContainsKey(subAnimatableDriverTarget.GetAnimatableDriver()
                            .GetAnimatable()))
                    {
                        animatableToPoseMap.Add(
                            subAnimatableDriverTarget.GetAnimatableDriver().GetAnimatable(),
                            new Dictionary<IAnimatableDriverTarget, float>());
                    }

                    animatableToPoseMap[subAnimatableDriverTarget.GetAnimatableDriver().GetAnimatable()].Add(
                        subAnimatableDriverTarget, weight);
                }
            }
        }

        // Each pose adds its target for this animatable with its weight, plus the targets that
        // target implies for the sub-animatables, under each of their own keys.
        for (int i = 0; i < posesWithAnimatable.Count; ++i)
        {
            IAnimatableDriverTarget hardwareTarget = posesWithAnimatable[i].GetTargetForAnimatable(animatable, false)
                .Clone();

            if (hardwareTarget != null)
            {
                //make sure we have the list in the map
                if (!animatableToPoseMap.ContainsKey(animatable))
                {
                    animatableToPoseMap.Add(animatable, new Dictionary<IAnimatableDriverTarget, float>());
                }

                // In this mode each pose target is first moved toward home by its own weight
                // before it is added, instead of home being a separate entry.
                if (BlendAgainstHome() && ProjectDefaults.Instance.defaults.useLegacyPoseMixerEvaluation)
                {
                    hardwareTarget = LegacyBlendTargetTowardsHome(hardwareTarget,
                        animatable.GetAnimatableDriver().GetHomeTarget(), weights[i]);
                }

                animatableToPoseMap[animatable].Add(hardwareTarget, weights[i]);

                //then any of it's sub-animatables
                var subAnimatableDriverTargets =
                    animatable.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(
                        hardwareTarget, includeSiblings);
                foreach (var subAnimatableDriverTarget in subAnimatableDriverTargets)
                {
                    if (!animatableToPoseMap.ContainsKey(subAnimatableDriverTarget.GetAnimatableDriver()
                            .GetAnimatable()))
                    {
                        animatableToPoseMap.Add(
                            subAnimatableDriverTarget.GetAnimatableDriver().GetAnimatable(),
                            new Dictionary<IAnimatableDriverTarget, float>());
                    }

                    animatableToPoseMap[subAnimatableDriverTarget.GetAnimatableDriver().GetAnimatable()].Add(
                        subAnimatableDriverTarget, weights[i]);
                }
            }
        }


        //then iterate over all of the driver targets for each animatable and weight average them for a single new driver target for that animatable
        if (animatableToPoseMap.Count > 0)
        {
            // The keys are copied to a list before the loop walks them.
            foreach (var mappedAnimatable in animatableToPoseMap.Keys.ToList())
            {
                Dictionary<IAnimatableDriverTarget, float> driverTargets = animatableToPoseMap[mappedAnimatable];

                // The type of the first stored target decides which averaging is used for the
                // whole entry.
                if (driverTargets.Keys.ToList()[0] is MovementDriverTarget) //single dimensional
                {
                    float totalWeight = 0;
                    foreach (var target in driverTargets.Keys)
                    {
                        totalWeight += driverTargets[target];
                    }

                    float movementTotal = 0;
                    foreach (var target in driverTargets.Keys)
                    {
                        // With positive total weight this sums movement times weight; when every
                        // weight is 0 each movement counts once, giving a plain mean below.
                        // Example: 0.2 at weight 1 and 0.8 at weight 3 give (0.2 + 2.4) / 4 =
                        // 0.65.
                        movementTotal += ((target as MovementDriverTarget).targetMovement * (totalWeight > 0 ? driverTargets[target] : 1));
                    }

                    float movementNormalized = 0;
                    if (totalWeight > 0)
                    {
                        movementNormalized = movementTotal / totalWeight;
                    }
                    else
                    {
                        movementNormalized = movementTotal / (float)driverTargets.Count;
                    }

                    resultListToModify.Add(new MovementDriverTarget(mappedAnimatable.GetAnimatableDriver(), movementNormalized));
                }
                else if (driverTargets.Keys.ToList()[0] is DimensionalMovementDriverTarget) //multi dimensional
                {
                    float totalWeight = 0;
                    // When all weights sum to 0, each target counts with weight 1, giving a plain mean.
                    bool hasWeight = driverTargets.Values.Sum() > 0;
                    
                    var movementTotals = new List<float>();
                    // The totals list is sized by the largest number of dimensions among the targets.
                    int dimensionCount = driverTargets.Keys.Max(t => (t as DimensionalMovementDriverTarget).targetMovements.Count);
                    for (int i = 0; i < dimensionCount; ++i)
                    {
                        movementTotals.Add(0);
                    }

                    foreach (var target in driverTargets.Keys)
                    {
                        totalWeight += driverTargets[target];

                        var castDriverTarget = (target as DimensionalMovementDriverTarget);

                        // A target with fewer dimensions adds to its own dimensions only, but is
                        // still divided by the full total weight.
                        for (int i = 0; i < castDriverTarget.targetMovements.Count; ++i)
                        {
                            movementTotals[i] += (castDriverTarget.targetMovements[i].targetMovement * (hasWeight ? driverTargets[target] : 1));
                        }

                    }

                    //parameters, normalized
                    {
                        var movementNormalized = new List<MovementDriverTarget>();
                        for (int i = 0; i < movementTotals.Count; ++i)
                        {
                            // With a total weight of 0 the plain mean over the targets is used.
                            float linearAdd = movementTotals[i] / (hasWeight ? totalWeight : (float)driverTargets.Count);
                            movementNormalized.Add(new MovementDriverTarget(mappedAnimatable.GetAnimatableDriver(), linearAdd));
                        }

                        resultListToModify.Add(new DimensionalMovementDriverTarget(mappedAnimatable.GetAnimatableDriver(), movementNormalized));
                    }
                }
                else
                {
                    Debug.LogError(" Not able to blend this kind of animatable yet...");
                }
            }
        }
    }

    #region Legacy Functionality

    // To preserve behavior for existing projects, blending an animatable with Home as a part of the pose blend happens in a legacy way, 
    // by mixing AFTER creating the value, instead of before.
    private IAnimatableDriverTarget LegacyBlendTargetTowardsHome(IAnimatableDriverTarget target, IAnimatableDriverTarget homeTarget,
    float targetWeight)
    {
        // Stays null when the two targets are not both single-movement targets, which leads to the
        // error log and a null return.
        IAnimatableDriverTarget returnTarget = null;

        if (target is MovementDriverTarget && homeTarget is MovementDriverTarget)
        {
            // Linear mix toward home: target 1.0, home 0.5, weight 0.25 give 0.25 + 0.375 = 0.625.
            float homeWeight = 1f - targetWeight;

            float weightedMiddle = (target as MovementDriverTarget).targetMovement * targetWeight;
            weightedMiddle += (homeTarget as MovementDriverTarget).targetMovement * homeWeight;

            returnTarget = new MovementDriverTarget(target.GetAnimatableDriver(), weightedMiddle);
        }
        else if (target is DimensionalMovementDriverTarget && homeTarget is DimensionalMovementDriverTarget)
        {
            Debug.LogError("todo");
        }

        if (returnTarget == null)
        {
            Debug.LogError("Unable to blend target towards home, incompatable target types");
        }

        return returnTarget;
    }
    #endregion

    #region For Serial Commands

    #region Convert Target Commands
    /// <summary>
    /// Always logs an error and returns null, so callers receive no serial curve from this driver.
    /// </summary>
    public ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        Debug.LogError("Pose Blending Animatables cannot convert movement curves to serial curves");
        return null;
    }

    #endregion

    #region Hardware Tracking
    /// <summary>
    /// Pose Blending Animatables pass these onto their sub-animatables
    /// </summary>
    /// <param name="effector"></param>
    /// <param name="hardwareTarget"></param>
    public void HandleHarwareTargetReported(IHardwareEffector effector, IAnimatableDriverTarget hardwareTarget)
    {
        // Only the direct sub-animatables are checked, but each one is matched against its full
        // recursive effector list, so the report is handed one level down and that driver passes
        // it on further.
        foreach (var animatable in GetAllSubAnimatables(false, false))
        {
            if (animatable.GetAnimatableDriver().GetHardwareEffectors(true).Contains(effector))
            {
                animatable.GetAnimatableDriver().HandleHarwareTargetReported(effector, hardwareTarget);
            }
        }
    }
    #endregion

    #endregion

    #endregion

    #endregion
}
