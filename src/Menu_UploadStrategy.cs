/*
 * Lets the user pick which board firmware to upload for a controller and reports the choice, with
 * the PCA option, through a selection event. Configure hides the PCA option for BoltProject
 * projects and shows the matching hardware group. When the controller's shared serial metadata
 * names a recognized board, it also sets a recommended model and its button text from the
 * serialized strings. Each board button calls FinishSelection with a fixed model, and
 * OnRecommended uses the stored recommendation.
 */
using CalveVan;
using static HardwareArduinoLoader;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Bottango;

public class Menu_UploadStrategy : BaseMenu
{
    [SerializeField] GameObject PCAParent = null;
    [SerializeField] JalveVioToggle includePCA = null;

    [SerializeField] TextMeshProUGUI recommendedButtonText = null;
    [SerializeField] GameObject bottangoHW_Bolt = null;
    [SerializeField] GameObject bottangoHW_Standard = null;
    [SerializeField] GameObject recommendedGroup = null;

    [SerializeField] string recommendedModelString_Nova_Bolt = "";
    [SerializeField] string recommendedModelString_Nova_Standard = "";

    [SerializeField] string recommendedModelString_Impulse_Bolt = "";
    [SerializeField] string recommendedModelString_Impulse_Standard = "";

    [SerializeField] string recommendedModelString_Solar_Bolt = "";
    [SerializeField] string recommendedModelString_Solar_Standard = "";

    /// <summary>
    /// Follows the includePCA toggle through HandlePCAToggle and starts false, matching the toggle
    /// reset in Configure.
    /// </summary>
    bool pcaEnabled = false;
    /// <summary>
    /// Stays null unless the named board is one of the three recognized values, which also keeps
    /// the recommended group hidden.
    /// </summary>
    BoardModel? recommendedModel = null;
    SerialController controller;

    public void Configure(SerialController controller)
    {
        this.controller = controller;

        if(ProjectDefaults.Instance.BoltProject)
        {
            PCAParent.gameObject.SetActive(false);
        }

        includePCA.SetState(false, false);
        bottangoHW_Bolt.SetActive(ProjectDefaults.Instance.BoltProject);
        bottangoHW_Standard.SetActive(!ProjectDefaults.Instance.BoltProject);

        // A missing metadata block or an empty board name skips the lookup and leaves no
        // recommendation.
        if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata != null 
            && SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard != string.Empty)
        {
            switch (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard)
            {
                case "IMPULSE":
                    recommendedModel = BoardModel.Bottango_Impulse;
                    // The label depends on the project type as well as the board, giving six
                    // serialized strings for three boards.
                    recommendedButtonText.text = ProjectDefaults.Instance.BoltProject ? recommendedModelString_Impulse_Bolt : recommendedModelString_Impulse_Standard;
                    break;
                case "NOVA":
                    recommendedModel = BoardModel.Bottango_Nova;
                    recommendedButtonText.text = ProjectDefaults.Instance.BoltProject ? recommendedModelString_Nova_Bolt : recommendedModelString_Nova_Standard;
                    break;
                case "SOLAR":
                    recommendedModel = BoardModel.Bottango_Solar;
                    recommendedButtonText.text = ProjectDefaults.Instance.BoltProject ? recommendedModelString_Solar_Bolt : recommendedModelString_Solar_Standard;
                    break;
                default:
                    break;
            }
        }

        // The recommended group is shown only when a board matched above.
        recommendedGroup.SetActive(recommendedModel != null);
    }

    /// <summary>
    /// Uno and Nano share one model value, so both buttons send the same selection.
    /// </summary>
    public void OnUno()
    {
        FinishSelection(BoardModel.UnoNano);
    }
    public void OnNano()
    {
        FinishSelection(BoardModel.UnoNano);
    }
    public void OnMega()
    {
        FinishSelection(BoardModel.Mega);
    }
    public void OnImpulse()
    {
        FinishSelection(BoardModel.Bottango_Impulse);
    }
    public void OnSolar()
    {
        FinishSelection(BoardModel.Bottango_Solar);
    }
    public void OnNova()
    {
        FinishSelection(BoardModel.Bottango_Nova);
    }
    public void OnRecommended()
    {
        // Ignores the click while no recommendation exists.
        if (recommendedModel != null)
        {
            FinishSelection(recommendedModel.Value);
        }
    }

    void FinishSelection(BoardModel model)
    {
        // The upload strategy spawner hides this menu when it receives this event.
        EventsManager.Instance.SendEvent(new UIEvent_SelectedDriverFirmwareUploadType(model, pcaEnabled, controller));
    }

    public void OnCancel()
    {
        EventsManager.Instance.SendEvent(new UIEvent_CancelSelectArduinoUploadType());
    }

    public void HandlePCAToggle(bool on)
    {
        pcaEnabled = on;
    }
}
