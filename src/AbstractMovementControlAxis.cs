using UnityEngine;

/// <summary>
/// Shared part of the axes that produce a normalized movement: the last movement they gave, which
/// incremental types continue from, and the input-occurred signal.
/// </summary>
public abstract class AbstractMovementControlAxis : AbstractControlAxis
{
    protected float lastMovement;
    protected bool hasLastMovement;

    /// <summary>
    /// Stores the movement, fires the input callback when it differs from the value before input,
    /// and wraps it as a target.
    /// </summary>
    protected IAnimatableDriverTarget MakeTarget(IAnimatableDriver driver, float movement)
    {
        lastMovement = movement;
        hasLastMovement = true;
        if (onInputCallback != null && cachedPreInputTarget is MovementDriverTarget preInput
            && !Mathf.Approximately(preInput.targetMovement, movement))
        {
            onInputCallback();
        }
        return new MovementDriverTarget(driver, movement);
    }

    /// <summary>
    /// The movement an incremental type starts from: its last one, or the animatable's current one.
    /// </summary>
    protected float GetStartingMovement(IAnimatableDriver driver, float fallback)
    {
        if (hasLastMovement)
        {
            return lastMovement;
        }
        if (driver != null && driver.GetCurrentTarget() is MovementDriverTarget current)
        {
            return current.targetMovement;
        }
        return fallback;
    }

    public override void RetargetToOverrideStartIfAppropriate(IAnimatableDriverTarget overrideStartTarget)
    {
        if (overrideStartTarget is MovementDriverTarget movementTarget && IsIncremental())
        {
            lastMovement = movementTarget.targetMovement;
            hasLastMovement = true;
        }
    }

    protected static float DeltaTime()
    {
        return Time.deltaTime > 0 ? Time.deltaTime : 1f / 60f;
    }
}
