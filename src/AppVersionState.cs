using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// What kind of build is running, read from the application version, and the supporters list the
/// about screen shows (a JSON object with the tiers "t0", "t1" and "t2").
/// </summary>
public class AppVersionState : MonoBehaviour
{
    public enum VersionState
    {
        Release,
        Preview
    }

    private const string SUPPORTERS_RESOURCE = "Supporters";

    private static AppVersionState _instance;
    /// <summary>
    /// The scene's instance, or a new one on its own GameObject when the scene has none.
    /// </summary>
    public static AppVersionState Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<AppVersionState>();
                if (_instance == null)
                {
                    _instance = new GameObject("AppVersionState").AddComponent<AppVersionState>();
                }
            }
            return _instance;
        }
    }

    public VersionState versionState { get; private set; } = VersionState.Release;

    /// <summary>
    /// Empty until a supporters list is known.
    /// </summary>
    public string supportersText { get; private set; } = string.Empty;

    private void Awake()
    {
        // Preview builds carry "preview" in their version, e.g. "1.4.0-preview2".
        string version = Application.version ?? string.Empty;
        versionState = version.ToLowerInvariant().Contains("preview") ? VersionState.Preview : VersionState.Release;

        TextAsset supporters = Resources.Load<TextAsset>(SUPPORTERS_RESOURCE);
        if (supporters != null)
        {
            SetSupportersText(supporters.text);
        }
    }

    public void SetSupportersText(string text)
    {
        supportersText = text ?? string.Empty;
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_SupportersUpdated());
        }
    }
}
