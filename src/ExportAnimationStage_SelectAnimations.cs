/*
 * First stage: lists one toggle row per animation clip in the animation manager and keeps a
 * three-state "all animations" toggle in step with the shared config. Rows report single changes
 * back through UpdateAllAnimsToggle. The all toggle adds or removes every clip at once, refreshes
 * each row, and leaves next enabled only while at least one clip is selected.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using static JalveVio.Core.UI.JalveVioThreeStateToggle;

public class ExportAnimationStage_SelectAnimations : MonoBehaviour
{
    [SerializeField]
    ExportAnimationStage_SelectAnimations_AnimationCell cellTemplate;
    [SerializeField]
    JalveVio.Core.UI.JalveVioButton nextButton;
    [SerializeField]
    JalveVio.Core.UI.JalveVioThreeStateToggle allAnimsToggle;

    private AnimationExportMenu exportMenu;

    List<ExportAnimationStage_SelectAnimations_AnimationCell> spawnedCells = new List<ExportAnimationStage_SelectAnimations_AnimationCell>();

    public void Configure(AnimationExportMenu exportMenu)
    {
        this.exportMenu = exportMenu;
        // The template is active during cloning so the copies start active, and it is hidden
        // afterwards.
        cellTemplate.gameObject.SetActive(true);
        foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
        {
            GameObject newObj = Object.Instantiate(cellTemplate.gameObject, cellTemplate.transform.parent);
            ExportAnimationStage_SelectAnimations_AnimationCell cellScript = newObj.GetComponent<ExportAnimationStage_SelectAnimations_AnimationCell>();
            cellScript.Configure(clip, this);
            spawnedCells.Add(cellScript);
        }

        cellTemplate.gameObject.SetActive(false);
        // Set interactable on every Configure, without checking how many clips are selected.
        nextButton.desiredInteractableState = true;
        UpdateAllAnimsToggle();
    }

    /// <summary>
    /// Rows are destroyed whenever the stage is deactivated, so Configure rebuilds them on the next
    /// visit.
    /// </summary>
    public void OnDisable()
    {
        foreach (ExportAnimationStage_SelectAnimations_AnimationCell cell in spawnedCells)
        {
            Object.Destroy(cell.gameObject);
        }
        spawnedCells = new List<ExportAnimationStage_SelectAnimations_AnimationCell>();
    }

    public void UpdateAllAnimsToggle()
    {
        // noneToggled becomes true once any clip is in the config, and allToggled becomes false
        // once any clip is missing. With 3 clips, 1 selected gives partial and 0 selected gives
        // off; with no clips at all the loop never runs and the toggle shows on.
        bool allToggled = true;
        bool noneToggled = false;
        foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
        {
            if (exportMenu.exportConfig.HasClip(clip))
                noneToggled = true;
            else
                allToggled = false;
        }

        if(noneToggled && !allToggled)
            allAnimsToggle.SetState(ThreeStateToggleState.partial, true);
        else if(!allToggled)
            allAnimsToggle.SetState(ThreeStateToggleState.off, true);
        else
            allAnimsToggle.SetState(ThreeStateToggleState.on, true);
    }
    /// <summary>
    /// partial leaves the config unchanged; only on and off add or remove clips.
    /// </summary>
    public void HandleAllAnimsToggle(JalveVio.Core.UI.JalveVioThreeStateToggle.ThreeStateToggleState toggleState)
    {
        foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
        {
            if(toggleState == ThreeStateToggleState.on && !exportMenu.exportConfig.HasClip(clip))
                exportMenu.exportConfig.AddClip(clip);
            else if (toggleState == ThreeStateToggleState.off && exportMenu.exportConfig.HasClip(clip))
                exportMenu.exportConfig.RemoveClip(clip);
        }
        foreach (ExportAnimationStage_SelectAnimations_AnimationCell cell in spawnedCells)
        {
            cell.UpdateToggle();
        }
        nextButton.desiredInteractableState = exportMenu.exportConfig.playbackClipSettings.Count > 0;
    }
}
