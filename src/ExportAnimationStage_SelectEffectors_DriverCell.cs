/*
 * Row for one serial controller in the effectors stage. It shows the controller name, clones one
 * effector cell per effector, and keeps a three-state toggle summarising which of those effectors
 * are excluded from export. Effector cells call UpdateOverallDriverToggle after changing the
 * exclusion list. The driver toggle in turn edits the list for every effector and refreshes each
 * cell. The row also shows whether the controller connects to or creates a wireless bridge.
 */
using CalveVan;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using JalveVio.Bottango;


public class ExportAnimationStage_SelectEffectors_DriverCell : MonoBehaviour
{
    [SerializeField]
    ExportAnimationStage_SelectEffectors_EffectorCell effectorCellTemplate;
    [SerializeField]
    TextMeshProUGUI driverNameText;
    [SerializeField]
    JalveVio.Core.UI.JalveVioThreeStateToggle driverToggle;
    [SerializeField]
    JalveVio.Core.UI.JalveVioButton nextButton;
    [SerializeField]
    GameObject bridgeStatusParent;
    [SerializeField]
    GameObject bridgeCreateIcon;
    [SerializeField]
    GameObject bridgeConnectIcon;
    [SerializeField]
    TextMeshProUGUI bridgeStatusText;

    List<IHardwareEffector> effectors;
    AnimationExportMenu exportMenu;
    /// <summary>
    /// Recreated in Configure and used by HandleDriverToggle to refresh each effector cell.
    /// </summary>
    List<ExportAnimationStage_SelectEffectors_EffectorCell> spawnedCells;

    public void Configure(SerialController controller, List<IHardwareEffector> effectors, AnimationExportMenu exportMenu)
    {

        this.effectors = effectors;
        this.exportMenu = exportMenu;
        driverNameText.text = (SerialCommsManager.Instance.GetMetaDataForController(controller).Name);

        effectorCellTemplate.gameObject.SetActive(true);
        spawnedCells = new List<ExportAnimationStage_SelectEffectors_EffectorCell>();
        foreach (IHardwareEffector effector in effectors)
        {
            GameObject newObj = Object.Instantiate(effectorCellTemplate.gameObject, effectorCellTemplate.transform.parent);
            ExportAnimationStage_SelectEffectors_EffectorCell cellScript = newObj.GetComponent<ExportAnimationStage_SelectEffectors_EffectorCell>();
            cellScript.Configure(effector, exportMenu, this);
            spawnedCells.Add(cellScript);
        }

        effectorCellTemplate.gameObject.SetActive(false);
        UpdateOverallDriverToggle();

        SerialControllerMetaData metaData = SerialCommsManager.Instance.GetMetaDataForController(controller);
        // A relay peer shows the connect icon with its bridge's name, or NONE plus a logged
        // warning when no bridge controller is found. A relay bridge shows the create icon with
        // its own name. Any other controller hides the bridge status.
        if (metaData.IsRelayPeer())
        {
            bridgeStatusParent.SetActive(true);
            bridgeCreateIcon.SetActive(false);
            bridgeConnectIcon.SetActive(true);
            var bridgeController = metaData.GetBridgeController();
            if (bridgeController != null)
            {
                bridgeStatusText.text = "Connect To Wireless Bridge: " + bridgeController.Name;
            }
            else
            {
                bridgeStatusText.text = "Connect To Wireless Bridge: NONE";
                Debug.LogWarning("No bridge controller for peer " + controller.Name);
            }
        }
        else if (metaData.IsRelayBridge())
        {
            bridgeStatusParent.SetActive(true);
            bridgeCreateIcon.SetActive(true);
            bridgeConnectIcon.SetActive(false);
            bridgeStatusText.text = "Create Wireless Bridge: " + metaData.Name;
        }
        else
        {
            bridgeStatusParent.SetActive(false);
        }
    }


    /// <summary>
    /// Counts how many of this driver's effectors are in excludedEffectors: all of them gives off,
    /// none gives on, anything else gives partial. For example, 3 effectors with 1 excluded shows
    /// partial. An empty effector list matches the first check and shows off.
    /// </summary>
    public void UpdateOverallDriverToggle()
    {
        List<IHardwareEffector> effectorsExcluded = new List<IHardwareEffector>();
        foreach (IHardwareEffector effector in effectors)
        {
            if (exportMenu.exportConfig.excludedEffectors.Contains(effector))
                effectorsExcluded.Add(effector);
        }

        if (effectorsExcluded.Count == effectors.Count)
        {
            driverToggle.SetState(JalveVio.Core.UI.JalveVioThreeStateToggle.ThreeStateToggleState.off, true);
        }
        else if (effectorsExcluded.Count == 0)
        {
            driverToggle.SetState(JalveVio.Core.UI.JalveVioThreeStateToggle.ThreeStateToggleState.on, true);
        }
        else
        {
            driverToggle.SetState(JalveVio.Core.UI.JalveVioThreeStateToggle.ThreeStateToggleState.partial, true);
        }
    }
    

    /// <summary>
    /// on removes each effector from excludedEffectors, off adds each one not yet in it, and
    /// partial changes nothing; the Contains checks stop this method from adding an effector twice.
    /// </summary>
    public void HandleDriverToggle(JalveVio.Core.UI.JalveVioThreeStateToggle.ThreeStateToggleState toggleState)
    {
        foreach (IHardwareEffector effector in effectors)
        {
            if (toggleState == JalveVio.Core.UI.JalveVioThreeStateToggle.ThreeStateToggleState.on &&
                 exportMenu.exportConfig.excludedEffectors.Contains(effector))
            {
                exportMenu.exportConfig.excludedEffectors.Remove(effector);
            }
            else if(toggleState == JalveVio.Core.UI.JalveVioThreeStateToggle.ThreeStateToggleState.off &&
                 !exportMenu.exportConfig.excludedEffectors.Contains(effector))
            {
                exportMenu.exportConfig.excludedEffectors.Add(effector);
            }
        }

        foreach (ExportAnimationStage_SelectEffectors_EffectorCell cell in spawnedCells)
        {
            cell.UpdateToggle();
        }
        // Next depends on the config's selectedEffectors, not on this driver alone.
        nextButton.desiredInteractableState = exportMenu.exportConfig.selectedEffectors.Count > 0;
    }
}
