/*
 * Drives a PoseBlend: it turns a two-value driver target, read as an X,Y point in blend space,
 * into a weight for each pose from the point positions, and the base class mixes the pose targets
 * with those weights. The home target is the centre, (0.5, 0.5), and this driver never blends
 * against home. Expressing a target also refreshes the part's view with the target and the
 * unfiltered pose weights.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CalveVan;
using JalveVio.Bottango.Articulation;

public class PoseBlendAnimatableDriver : AbstractPoseBlendingAnimatableDriver
{
    private PoseBlend poseBlend;
    public PoseBlendAnimatableDriver(PoseBlend poseBlend) : base(poseBlend)
    {
        this.poseBlend = poseBlend;
        ClearExpressedTarget();
    }

    /// <summary>
    /// The view gets a clone of the stored target plus weights for every point, since no animatable
    /// filter is passed.
    /// </summary>
    public override void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        base.ExpressTarget(driverTarget);
        if (poseBlend.partView != null)
        {
            (poseBlend.partView as PoseBlendView).UpdateView(lastExpressedTarget.Clone() as DimensionalMovementDriverTarget, GetWeightsOfTargetPosesForDriverTarget(lastExpressedTarget));
        }
    }

    /// <summary>
    /// Two values of 0.5: the centre of blend space on both axes.
    /// </summary>
    public override IAnimatableDriverTarget GetHomeTarget()
    {
        List<MovementDriverTarget> targetMovements = new List<MovementDriverTarget>();
        
        targetMovements.Add(new MovementDriverTarget(this, 0.5f));
        targetMovements.Add(new MovementDriverTarget(this, 0.5f));
        
        return new DimensionalMovementDriverTarget(this, targetMovements);
    }

    #region blending functions
    protected override List<IAnimatable> GetAllPosedAnimatables()
    {
        return poseBlend.GetAllAnimatables();
    }

    /// <summary>
    /// With a filter, only poses that contain that animatable are weighed, in the same order the
    /// base class uses to pair weights with poses.
    /// </summary>
    public override Dictionary<TargetPose, float> GetWeightsOfTargetPosesForDriverTarget(DimensionalMovementDriverTarget driverTarget, IAnimatable animatableToFilterAgaisnt = null)
    {
        var returnedTargetPoseWeights = new Dictionary<TargetPose, float>();

        //we order by the posesWithAnimatable
        var relevantPoses = new List<PoseBlend.PoseBlendWeightPoint>();
        if (animatableToFilterAgaisnt != null)
        {
            var posesWithAnimatable = GetTargetPosesesWithAnimatable(animatableToFilterAgaisnt);
            foreach (var pose in posesWithAnimatable)
            {
                relevantPoses.Add(poseBlend.GetBlendWeightPointForPose(pose));
            }
        }
        else
        {
            relevantPoses = poseBlend.weightPoints;
        }

        if (relevantPoses.Count == 0)
        {
            return returnedTargetPoseWeights;
        }

        // A single relevant pose always takes full weight, wherever it sits.
        if (relevantPoses.Count == 1)
        {
            returnedTargetPoseWeights.Add(relevantPoses[0].targetPose, 1f);
            return returnedTargetPoseWeights;
        }

        Vector2[] purePositions = new Vector2[relevantPoses.Count];
        for (int i = 0; i < relevantPoses.Count; ++i)
        {
            purePositions[i] = relevantPoses[i].position;
        }

        //fetch the ideal target in weighted space
        Vector2 idealTarget = new Vector2(driverTarget.targetMovements[0].targetMovement, driverTarget.targetMovements[1].targetMovement);

        float[] purePositionsWeights = GetWeightForPositions(purePositions, idealTarget);

        for (int i = 0; i < relevantPoses.Count; ++i)
        {
            TargetPose pose = relevantPoses[i].targetPose;
            returnedTargetPoseWeights.Add(pose, purePositionsWeights[i]);
        }

        return returnedTargetPoseWeights;
    }

    /// <summary>
    /// Keeps weight-point order, which is the order weights are matched against in the base class.
    /// </summary>
    protected override List<TargetPose> GetTargetPosesesWithAnimatable(IAnimatable animatable)
    {
        List<TargetPose> posesWithAnimatable = new List<TargetPose>();
        for (int i = 0; i < poseBlend.weightPoints.Count; ++i)
        {
            if (poseBlend.weightPoints[i].targetPose.GetCurrentPose(false).ContainsKey(animatable))
            {
                posesWithAnimatable.Add(poseBlend.weightPoints[i].targetPose);
            }
        }

        return posesWithAnimatable;
    }


    // from https://codereview.stackexchange.com/questions/113158/weight-multiple-points-by-relative-distance-to-target-point/113266#113266
    private float[] GetWeightForPositions(Vector2[] positions, Vector2 target)
    {
        var distinctPositions = positions.Distinct().ToList();

        var normWeights = new float[distinctPositions.Count];

        for (int ptIndex = 0; ptIndex < distinctPositions.Count; ++ptIndex)
        {
            float minWeight = float.MaxValue;
            var ptX = distinctPositions[ptIndex];

            for (int ptYIndex = 0; ptYIndex < distinctPositions.Count; ++ptYIndex)
            {
                if (ptYIndex != ptIndex)
                {
                    var ptY = distinctPositions[ptYIndex];
                    var vectorFwd = target - ptX;
                    var vectorSide = ptY - ptX;

                    // Projects the target onto the line from this point to the other: closeness is
                    // 1 minus the projected fraction, clamped to 0..1. Points at Y 0 and Y 1 with
                    // target Y 0.25 give 0.75 and 0.25.
                    var closeness = Mathf.Clamp01(1 - Vector3.Dot(vectorFwd, vectorSide) / vectorSide.sqrMagnitude);

                    minWeight = Mathf.Min(minWeight, closeness);
                }
            }

            normWeights[ptIndex] = minWeight;
        }

        var purePositionsWeights = new float[positions.Length];
        for (int i = 0; i < positions.Length; ++i)
        {
            //find all of the weights that use the same position
            var sharedPositionWeights = new List<int>();
            for (int j = 0; j < positions.Length; ++j)
            {
                if (positions[i] == positions[j])
                {
                    sharedPositionWeights.Add(j);
                }
            }

            int purePositionIndex = distinctPositions.IndexOf(positions[i]);

            // Example: two poses at the same position with weight 0.6 each get 0.3.
            float averageWeight = normWeights[purePositionIndex] / (float)sharedPositionWeights.Count;

            //apply the average weight across all, that will split the contribution between rows with the same position
            foreach (int j in sharedPositionWeights)
            {
                purePositionsWeights[j] = averageWeight;
            }
        }

        return purePositionsWeights;
    }
    #endregion

    /// <summary>
    /// Always false, so home is never mixed in and an animatable found in only one pose takes that
    /// pose at full weight.
    /// </summary>
    protected override bool BlendAgainstHome()
    {
        return false;
    }
}
