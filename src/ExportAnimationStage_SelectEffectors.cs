/*
 * Second stage: checks every effector driven by the selected clips, then either reports the ones
 * that cannot be exported or lists the effectors grouped by serial controller. If any effector
 * fails the check, the list is hidden, next is disabled and the names are appended to the warning
 * text. Otherwise StudioExport groups the effectors by controller and one driver cell is cloned
 * per controller. With no controllers an empty-state object is shown and next is disabled.
 */
using CalveVan;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class ExportAnimationStage_SelectEffectors : MonoBehaviour
{
    [SerializeField]
    ExportAnimationStage_SelectEffectors_DriverCell driverCellTemplate;
    [SerializeField]
    GameObject emptyEffectorsObject;
    [SerializeField]
    TextMeshProUGUI badIdentifierText;
    [SerializeField]
    JalveVio.Core.UI.JalveVioButton nextButton;

    private List<ExportAnimationStage_SelectEffectors_DriverCell> spawnedDriverCells = new List<ExportAnimationStage_SelectEffectors_DriverCell>();

    public void Configure(AnimationExportMenu exportMenu)
    {
        List<string> badNameIdentifiers = new List<string>();
        foreach (BotAnimationClip clip in exportMenu.exportConfig.GetSelectedClips())
        {
            foreach (BotAnimationTrack animationTrack in clip.animationTracks)
            {
                // Tracks with no animatable are skipped before their driver is requested.
                if (animationTrack.animatable != null)
                {

                    List<IHardwareEffector> hardwareEffectors = animationTrack.GetAnimatableDriver().GetHardwareEffectors(true);
                    foreach (IHardwareEffector hardwareEffector in hardwareEffectors)
                    {
                        // An EffectorPart fails when its could-go-live result is anything but
                        // CouldGoLive, and a BotMediaEffector fails when it is not set to play on
                        // hardware or CouldGoLive returns false. Other effector types are never
                        // reported. The same effector can be listed more than once if several
                        // tracks use it.
                        if (hardwareEffector is EffectorPart && (hardwareEffector as EffectorPart).GetCouldGoLiveResult().result != EffectorPart.CouldGoLiveResult.Result.CouldGoLive)
                        {
                            badNameIdentifiers.Add(hardwareEffector.GetName());

                        }
                        else if (hardwareEffector is BotMediaEffector && ((hardwareEffector as BotMediaEffector).playOnHardware == false || (hardwareEffector as BotMediaEffector).CouldGoLive() == false))
                        {
                            badNameIdentifiers.Add(hardwareEffector.GetName());
                        }
                    }
                }
            }
        }

        if (badNameIdentifiers.Count > 0)
        {
            emptyEffectorsObject.SetActive(false);
            badIdentifierText.gameObject.SetActive(true);
            driverCellTemplate.gameObject.SetActive(false);
            nextButton.desiredInteractableState = false;
            // Text is appended to whatever the field already holds; with names A and B, the added
            // text is two line breaks followed by "Conflicting Effectors: A, B."
            badIdentifierText.text += "\n";
            badIdentifierText.text += "\n";
            badIdentifierText.text += "Conflicting Effectors: ";
            for (int i = 0; i < badNameIdentifiers.Count; i++)
            {
                badIdentifierText.text += badNameIdentifiers[i];
                if (i == badNameIdentifiers.Count - 1)
                {
                    badIdentifierText.text += ".";
                }
                else
                {
                    badIdentifierText.text += ", ";
                }
            }
            // No driver cells are spawned when any conflict exists.
            return;
        }

        Dictionary<SerialController, List<IHardwareEffector>> driversAndEffectors = 
            StudioExport.GetDriversAndEffectorsForAnimations(exportMenu.exportConfig.GetSelectedClips());

        if (driversAndEffectors.Keys.Count > 0)
        {

            emptyEffectorsObject.SetActive(false);
            driverCellTemplate.gameObject.SetActive(true);
            foreach (SerialController controller in driversAndEffectors.Keys)
            {
                GameObject newObj = Object.Instantiate(driverCellTemplate.gameObject, driverCellTemplate.transform.parent);
                ExportAnimationStage_SelectEffectors_DriverCell cellScript = newObj.GetComponent<ExportAnimationStage_SelectEffectors_DriverCell>();
                cellScript.Configure(controller, driversAndEffectors[controller], exportMenu);
                spawnedDriverCells.Add(cellScript);
            }
            driverCellTemplate.gameObject.SetActive(false);
        }
        else
        {
            emptyEffectorsObject.SetActive(true);
            nextButton.desiredInteractableState = false;
            driverCellTemplate.gameObject.SetActive(false);
            badIdentifierText.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Destroys the driver cells so the next Configure starts from an empty list.
    /// </summary>
    public void OnDisable()
    {
        foreach (ExportAnimationStage_SelectEffectors_DriverCell cell in spawnedDriverCells)
        {
            Object.Destroy(cell.gameObject);
        }
        spawnedDriverCells = new List<ExportAnimationStage_SelectEffectors_DriverCell>();
    }
}
