using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A colour as a dimensional target: three dimensions, red, green and blue, each 0..1.
/// </summary>
public static class ColorDriverTargetUtil
{
    public static DimensionalMovementDriverTarget ColorToDimensionalTarget(Color color, IAnimatableDriver driver)
    {
        List<MovementDriverTarget> channels = new List<MovementDriverTarget>()
        {
            new MovementDriverTarget(driver, Mathf.Clamp01(color.r)),
            new MovementDriverTarget(driver, Mathf.Clamp01(color.g)),
            new MovementDriverTarget(driver, Mathf.Clamp01(color.b))
        };
        return new DimensionalMovementDriverTarget(driver, channels);
    }

    /// <summary>
    /// Missing channels (or a missing target) read as 0; the colour is opaque.
    /// </summary>
    public static Color DimensionalTargetToColor(DimensionalMovementDriverTarget target)
    {
        float[] channels = new float[3];
        if (target != null && target.targetMovements != null)
        {
            for (int i = 0; i < channels.Length && i < target.targetMovements.Count; i++)
            {
                if (target.targetMovements[i] != null)
                {
                    channels[i] = Mathf.Clamp01(target.targetMovements[i].targetMovement);
                }
            }
        }
        return new Color(channels[0], channels[1], channels[2], 1f);
    }
}
