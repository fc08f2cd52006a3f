using UnityEngine;

/// <summary>
/// Processing of values pushed through the web API: optional smoothing, and whether a pushed value
/// is consumed by the read.
/// </summary>
public class ExternalAPIProcessingConfig : IControlMapInputProviderProcessingConfig
{
    public bool smooth = false;
    public float smoothingMaster = 0f;
    public Vector2 smoothingClampRange = new Vector2(0, 1);
    public bool clearOnRead = false;
}
