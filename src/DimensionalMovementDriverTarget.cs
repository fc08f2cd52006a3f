using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A target with one normalized movement per dimension (pose weights of a mixer, blend
/// coordinates, colour channels).
/// </summary>
public class DimensionalMovementDriverTarget : IAnimatableDriverTarget
{
    /// <summary>
    /// Not serialized; restored through RebuildAfterDesierialization after loading.
    /// </summary>
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;

    public List<MovementDriverTarget> targetMovements = new List<MovementDriverTarget>();

    public DimensionalMovementDriverTarget(IAnimatableDriver animatableDriver, List<MovementDriverTarget> targetMovements)
    {
        this.animatableDriver = animatableDriver;
        this.targetMovements = targetMovements ?? new List<MovementDriverTarget>();
    }

    public DimensionalMovementDriverTarget()
    {
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        animatableDriver = driver;
        foreach (MovementDriverTarget movement in targetMovements)
        {
            movement.RebuildAfterDesierialization(driver);
        }
    }

    /// <summary>
    /// Same driver and the same number of dimensions, each approximately equal.
    /// </summary>
    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        DimensionalMovementDriverTarget otherTarget = other as DimensionalMovementDriverTarget;
        if (otherTarget == null || otherTarget.animatableDriver != animatableDriver)
        {
            return false;
        }
        if (otherTarget.targetMovements.Count != targetMovements.Count)
        {
            return false;
        }
        for (int i = 0; i < targetMovements.Count; i++)
        {
            if (!targetMovements[i].IsEquivilent(otherTarget.targetMovements[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Deep copy: each dimension is cloned, the driver is shared.
    /// </summary>
    public IAnimatableDriverTarget Clone()
    {
        List<MovementDriverTarget> clonedMovements = new List<MovementDriverTarget>();
        foreach (MovementDriverTarget movement in targetMovements)
        {
            clonedMovements.Add(movement.Clone() as MovementDriverTarget);
        }
        return new DimensionalMovementDriverTarget(animatableDriver, clonedMovements);
    }
}
