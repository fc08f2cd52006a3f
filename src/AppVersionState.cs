using UnityEngine;

/// <summary>
/// What kind of build is running, read from the application version, and the supporters list the
/// about screen shows.
/// </summary>
public class AppVersionState : MonoBehaviour
{
    public enum VersionState
    {
        Release,
        Preview
    }

    private static AppVersionState _instance;
    public static AppVersionState Instance
    {
        get
        {
            // Finds the instance in the scene the first time it is needed. This is null if there
            // is none.
            if (_instance == null)
            {
                _instance = FindObjectOfType<AppVersionState>();
            }
            return _instance;
        }
    }

    public VersionState versionState { get; private set; } = VersionState.Release;

    /// <summary>
    /// The supporters list the about screen shows: a JSON object with the tiers "t0", "t1" and
    /// "t2"; empty, the screen hides its tiers.
    /// </summary>
    public string supportersText { get; } = string.Empty;

    private void Awake()
    {
        // Preview builds carry "preview" in their version, e.g. "1.4.0-preview2".
        string version = Application.version ?? string.Empty;
        versionState = version.ToLowerInvariant().Contains("preview") ? VersionState.Preview : VersionState.Release;
    }
}
