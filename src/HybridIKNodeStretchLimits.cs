using UnityEngine;

/// <summary>
/// How far a stretching IK node may slide, per local axis, from where it started.
/// </summary>
public class HybridIKNodeStretchLimits
{
    public Vector3 minStretchLimits = Vector3.zero;
    public Vector3 maxStretchLimits = Vector3.zero;

    public Vector3 Clamp(Vector3 offset)
    {
        return new Vector3(
            Mathf.Clamp(offset.x, Mathf.Min(minStretchLimits.x, maxStretchLimits.x), Mathf.Max(minStretchLimits.x, maxStretchLimits.x)),
            Mathf.Clamp(offset.y, Mathf.Min(minStretchLimits.y, maxStretchLimits.y), Mathf.Max(minStretchLimits.y, maxStretchLimits.y)),
            Mathf.Clamp(offset.z, Mathf.Min(minStretchLimits.z, maxStretchLimits.z), Mathf.Max(minStretchLimits.z, maxStretchLimits.z)));
    }
}
