/*
 * Row for one effector: its toggle is on when the effector is absent from the config's
 * excludedEffectors. Switching it edits that list, refreshes the parent driver's three-state
 * toggle and updates the next button.
 */
using CalveVan;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static JalveVio.Core.UI.JalveVioThreeStateToggle;

public class ExportAnimationStage_SelectEffectors_EffectorCell : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI effectorNameText;
    [SerializeField]
    JalveVio.Core.UI.JalveVioToggle effectorToggle;
    [SerializeField]
    JalveVio.Core.UI.JalveVioButton nextButton;

    private ExportAnimationStage_SelectEffectors_DriverCell driverCell;
    private IHardwareEffector effector;
    private AnimationExportMenu exportMenu;

    public void Configure(
        IHardwareEffector effector, AnimationExportMenu exportMenu, ExportAnimationStage_SelectEffectors_DriverCell driverCell)
    {
        this.driverCell = driverCell;
        this.effector = effector;
        this.exportMenu = exportMenu;
        effectorNameText.text = effector.GetName();
        effectorToggle.SetState(!exportMenu.exportConfig.excludedEffectors.Contains(effector), false);
    }


    /// <summary>
    /// The driver toggle is refreshed only when the list actually changed, but the next button is
    /// recomputed on every call.
    /// </summary>
    public void HandleToggle(bool on)
    {
        if (on)
        {
            if (exportMenu.exportConfig.excludedEffectors.Contains(effector))
            {
                exportMenu.exportConfig.excludedEffectors.Remove(effector);
                driverCell.UpdateOverallDriverToggle();
            }
        }
        else if (!exportMenu.exportConfig.excludedEffectors.Contains(effector))
        {
            exportMenu.exportConfig.excludedEffectors.Add(effector);
            driverCell.UpdateOverallDriverToggle();
        }
        nextButton.desiredInteractableState = exportMenu.exportConfig.selectedEffectors.Count > 0;
    }

    /// <summary>
    /// Called by the driver cell after a bulk change; SetState runs, animated, only when the shown
    /// state differs from the config.
    /// </summary>
    public void UpdateToggle()
    {
        bool effectorToggleIsOn = effectorToggle.isOn;
        bool shouldBeOn = !exportMenu.exportConfig.excludedEffectors.Contains(effector);
        if(shouldBeOn != effectorToggleIsOn)
            effectorToggle.SetState(shouldBeOn, true);
    }
}
