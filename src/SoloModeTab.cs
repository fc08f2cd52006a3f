/*
 * Shows the soloed model's media name, from GetName(true), when the menu is configured.
 */
using TMPro;
using JalveVio.Core.UI;
using UnityEngine;

public class SoloModeTab : BaseMenu
{
    [SerializeField] private TextMeshProUGUI modelName;

    public override void Configure()
    {
        modelName.text = CustomModelManager.Instance.soloedModel.mediaPath.GetName(true);
    }
}
