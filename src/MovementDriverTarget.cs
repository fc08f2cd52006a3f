/*
 * Holds one float movement target tied to a driver. Two targets count as equal when they share the
 * same driver reference and have approximately equal floats. The driver is left out of JSON, so
 * after loading it has to be restored through RebuildAfterDesierialization.
 */
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Represents movement for a motor effector as a normalized, floating point value.
/// 0 is fully retracted, 1 is fully extracted.
/// </summary>
public class MovementDriverTarget : IAnimatableDriverTarget
{
    /// <summary>
    /// Left out of JSON, so a deserialized instance has a null driver until
    /// RebuildAfterDesierialization supplies one.
    /// </summary>
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;

    public float targetMovement;

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public MovementDriverTarget(IAnimatableDriver animatableDriver, float targetMovement)
    {
        this.animatableDriver = animatableDriver;
        this.targetMovement = targetMovement;
    }

    public MovementDriverTarget()
    {
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        this.animatableDriver = driver;
    }

    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if (!(other is MovementDriverTarget))
            return false;

        if ((other as MovementDriverTarget).animatableDriver != animatableDriver)
            return false;

        if (!Mathf.Approximately((other as MovementDriverTarget).targetMovement, targetMovement))
            return false;

        return true;
    }

    public IAnimatableDriverTarget Clone()
    {
        // The clone shares the same driver reference; only the float value is duplicated.
        return new MovementDriverTarget(animatableDriver, targetMovement);
    }
}
