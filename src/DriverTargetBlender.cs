/*
 * Merges several weighted driver targets into one. The rule is chosen by the type of the first key
 * in the dictionary's enumeration order, and that first key also supplies the driver for the
 * result. Movement targets become a weighted mean and dimensional targets a weighted mean per
 * axis. On-off targets are combined with AND, and a trigger is passed through unchanged. Any key
 * whose type differs from the first logs an error and gives null, as does an empty dictionary or
 * an unhandled target type.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DriverTargetBlender
{
    public static IAnimatableDriverTarget Blend(Dictionary<IAnimatableDriverTarget, float> targets)
    {
        if (targets.Count == 0)
        {
            return null;
        }

        List<IAnimatableDriverTarget> keys = new List<IAnimatableDriverTarget>(targets.Keys);

        // A single entry is returned as is, without building a new target, whatever its weight.
        if (targets.Count == 1)
        {
            return keys[0];
        }

        // Picks the target that decides the blending rule and provides the driver for every new
        // target built below.
        IAnimatableDriverTarget primaryTarget = null;
        for(int i = 0; i < keys.Count; i++)
        {
            if(keys[i] != null)
            {
                primaryTarget = keys[i];
                break;
            }
        }

        //all null, return null
        if(primaryTarget == null)
        {
            return null;
        }

        if (primaryTarget is TriggerDriverTarget)
        {
            // Triggers are not averaged, and weights play no part: the primary trigger itself is
            // returned.
            foreach (var val in keys)
            {
                if (val == null)
                {
                    return null;
                }
            }

            return primaryTarget;
        }
        else if (primaryTarget is MovementDriverTarget)
        {
            // Weighted mean: 0.2 with weight 1 and 0.8 with weight 3 gives (0.2 + 2.4) / 4 = 0.65.
            // If the weights sum to 0, the float division yields NaN or infinity.
            float totalWeight = 0;
            float bWeightedMovement = 0;

            foreach (var val in keys)
            {
                if (!(val is MovementDriverTarget))
                {
                    Debug.LogError("Target type mismatch for blending");
                    return null;
                }

                totalWeight += targets[val];
                bWeightedMovement += (val as MovementDriverTarget).targetMovement * targets[val];
            }

            return new MovementDriverTarget(primaryTarget.GetAnimatableDriver(), bWeightedMovement / totalWeight);
        }
        else if (primaryTarget is DimensionalMovementDriverTarget)
        {
            // Each axis is averaged separately with the same per-target weight. The axis count
            // comes from the primary target, so every other target must have at least that many
            // axes or the indexing throws.
            float totalWeight = 0;
            List<float> weightedMovements = new List<float>();
            for (int i = 0; i < (primaryTarget as DimensionalMovementDriverTarget).targetMovements.Count; i++)
            {
                weightedMovements.Add(0);
            }

            foreach (var val in keys)
            {
                totalWeight += targets[val];
                if (!(val is DimensionalMovementDriverTarget))
                {
                    Debug.LogError("Target type mismatch for blending");
                    return null;
                }

                for (int i = 0; i < (primaryTarget as DimensionalMovementDriverTarget).targetMovements.Count; i++)
                {
                    weightedMovements[i] += (val as DimensionalMovementDriverTarget).targetMovements[i].targetMovement * targets[val];
                }
            }

            List<MovementDriverTarget> newTargets = new List<MovementDriverTarget>();
            for (int i = 0; i < (primaryTarget as DimensionalMovementDriverTarget).targetMovements.Count; i++)
            {
                float averageWeightedMovement = weightedMovements[i] / totalWeight;
                newTargets.Add(new MovementDriverTarget(primaryTarget.GetAnimatableDriver(), averageWeightedMovement));
            }

            return new DimensionalMovementDriverTarget(primaryTarget.GetAnimatableDriver(), newTargets);
        }
        else if (primaryTarget is OnOffDriverTarget)
        {
            // The blend is on only if every target is on; a single off target turns it off,
            // whatever the weights.
            bool overalOn = true;
            foreach (var val in keys)
            {
                if (!(val is OnOffDriverTarget))
                {
                    Debug.LogError("Target type mismatch for blending");
                    return null;
                }

                if (!(val as OnOffDriverTarget).on)
                {
                    overalOn = false;
                }
            }

            return new OnOffDriverTarget(primaryTarget.GetAnimatableDriver(), overalOn);
        }

        // A primary target of any other type gives null.
        return null;
    }
}
