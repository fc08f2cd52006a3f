using UnityEngine;

/// <summary>
/// Float comparisons written as extension methods, e.g. position.x.Approximately(home.x).
/// </summary>
public static class FloatExtensions
{
    public static bool Approximately(this float a, float b)
    {
        return Mathf.Approximately(a, b);
    }
}
