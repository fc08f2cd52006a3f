using UnityEngine;

/// <summary>
/// Smoothing for Input System reads. smoothingMaster runs 0 (off) to 1 (heaviest), and the smoothed
/// value is kept inside smoothingClampRange.
/// </summary>
public class InputSystemProcessingConfig : IControlMapInputProviderProcessingConfig
{
    public float smoothingMaster = 0f;
    public Vector2 smoothingClampRange = new Vector2(0, 1);
}
