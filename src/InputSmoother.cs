using UnityEngine;

/// <summary>
/// Follows a raw input with a smoothing ramp. smoothing 0 passes the raw value through; toward 1 the
/// ramp gets longer (rampRangeMin to rampRangeMax: x is the smoothing time in seconds, y the top
/// speed in ranges per second) and the change of speed per second falls from rampChangeRate.y to
/// rampChangeRate.x.
/// </summary>
public class InputSmoother
{
    private float? current;
    private float velocity;

    public float Update(float raw, float smoothing, Vector2 rampChangeRate, Vector2 rampRangeMin, Vector2 rampRangeMax, Vector2 clampRange)
    {
        float min = Mathf.Min(clampRange.x, clampRange.y);
        float max = Mathf.Max(clampRange.x, clampRange.y);
        raw = Mathf.Clamp(raw, min, max);

        if (current == null || smoothing <= 0f)
        {
            current = raw;
            velocity = 0;
            return raw;
        }

        smoothing = Mathf.Clamp01(smoothing);
        float deltaTime = Time.deltaTime > 0 ? Time.deltaTime : 1f / 60f;
        float span = Mathf.Max(max - min, 0.0001f);
        float smoothTime = Mathf.Lerp(rampRangeMin.x, rampRangeMax.x, smoothing);
        float maxSpeed = Mathf.Lerp(rampRangeMax.y, rampRangeMin.y, smoothing) * span;
        float maxAcceleration = Mathf.Lerp(rampChangeRate.y, rampChangeRate.x, smoothing) * span;

        float previousVelocity = velocity;
        float next = Mathf.SmoothDamp(current.Value, raw, ref velocity, smoothTime, maxSpeed, deltaTime);
        // The change of speed is limited, so a sudden jump of the input eases in.
        float limitedVelocity = Mathf.MoveTowards(previousVelocity, velocity, maxAcceleration * deltaTime);
        if (!Mathf.Approximately(limitedVelocity, velocity))
        {
            velocity = limitedVelocity;
            next = current.Value + velocity * deltaTime;
        }

        current = Mathf.Clamp(next, min, max);
        return current.Value;
    }

    public void Reset()
    {
        current = null;
        velocity = 0;
    }
}
