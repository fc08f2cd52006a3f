/*
 * Row for one clip: its toggle adds or removes that clip in the export config, updates the next
 * button, then asks the parent list to recompute the three-state all toggle.
 */
using TMPro;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class ExportAnimationStage_SelectAnimations_AnimationCell : MonoBehaviour
{
    [SerializeField]
    JalveVio.Core.UI.JalveVioToggle toggle;
    /// <summary>
    /// The config is read through this serialized reference, not through the parent stage;
    /// Configure does not set it.
    /// </summary>
    [SerializeField]
    AnimationExportMenu exportMenu;
    [SerializeField]
    TextMeshProUGUI animName;
    [SerializeField]
    JalveVio.Core.UI.JalveVioButton nextButton;

    private BotAnimationClip clip;
    private ExportAnimationStage_SelectAnimations parent;

    public void Configure(BotAnimationClip clip, ExportAnimationStage_SelectAnimations parent)
    {
        this.clip = clip;
        toggle.SetState(exportMenu.exportConfig.HasClip(clip), false);
        animName.text = clip.name;
        this.parent = parent;
    }

    
    /// <summary>
    /// The config changes only when the toggle disagrees with it, so a repeated on or off does
    /// nothing; next is disabled only when the last clip is removed.
    /// </summary>
    public void HandleToggle(bool on)
    {
        if (on && !exportMenu.exportConfig.HasClip(clip))
        {
            exportMenu.exportConfig.AddClip(clip);
            nextButton.desiredInteractableState = true;
        }
        else if (!on && exportMenu.exportConfig.HasClip(clip))
        {
            exportMenu.exportConfig.RemoveClip(clip);
            if (exportMenu.exportConfig.playbackClipSettings.Count == 0)
                nextButton.desiredInteractableState = false;
        }

        parent.UpdateAllAnimsToggle();
    }
    public void UpdateToggle()
    {
        toggle.SetState(exportMenu.exportConfig.HasClip(clip), true);
    }

}
