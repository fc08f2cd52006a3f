using TMPro;
using UnityEngine;

/// <summary>
/// The home screen's cell about the app's version: it shows the version that is running.
/// </summary>
public class AppUpdateCell : MonoBehaviour
{
    public TextMeshProUGUI versionLabel;

    public void Configure()
    {
        if (versionLabel != null)
        {
            versionLabel.text = "Version " + Application.version;
        }
    }
}
