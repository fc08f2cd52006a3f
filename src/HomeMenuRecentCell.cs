using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// One recent project on the home screen: shows the file's name and where it is, and opens it when
/// clicked.
/// </summary>
public class HomeMenuRecentCell : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI pathText;

    private string projectPath;

    public void Configure(string projectPath)
    {
        this.projectPath = projectPath;

        if (nameText != null)
        {
            nameText.text = Path.GetFileNameWithoutExtension(projectPath);
        }
        if (pathText != null)
        {
            pathText.text = Path.GetDirectoryName(projectPath);
        }
    }

    /// <summary>
    /// A file removed since the list was read is reported by the loader, not opened.
    /// </summary>
    public void OnClick()
    {
        if (string.IsNullOrEmpty(projectPath))
        {
            return;
        }
        StudioSaveLoad.DeserializeProjectFromPath(projectPath);
    }
}
