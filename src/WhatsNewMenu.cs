/*
 * Builds the What's New dialog: a heading with the running app version, then one cloned label per
 * line that WhatsNewParser extracts from the WhatsNew text resource.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class WhatsNewMenu : BaseMenu
{
    [SerializeField] TextMeshProUGUI versionText;
    [SerializeField] TextMeshProUGUI template;
    [SerializeField] private float overrideVeilAlpha = 0.45f;

    private const string filePath = "WhatsNew";

    public override void Configure()
    {
        versionText.text = "What's new in version " + Application.version;
        
        TextAsset textAsset = Resources.Load<TextAsset>(filePath);
        // If the resource is absent only the heading shows; the template is hidden below in both
        // cases.
        if (textAsset != null)
        {
            template.gameObject.SetActive(true);
            foreach(string bullet in WhatsNewParser.ParseWhatsNewText(textAsset))
            {
                GameObject.Instantiate(template, template.transform.parent).text = bullet;
            }
        }

        template.gameObject.SetActive(false);
    }

    public void Close()
    {
        EventsManager.Instance.SendEvent(new UIEvent_DismissWhatsNew());
    }
	public void ChangeLog()
    {
        Application.OpenURL("https://www.studio-site.example/version-history");
	}

    /// <summary>
    /// Supplies this menu's own veil alpha, 0.45 unless set in the inspector.
    /// </summary>
    public override float? GetOverrideVeilAlpha() => overrideVeilAlpha;
}
