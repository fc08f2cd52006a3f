/*
 * Sets up one option in a driver's connection-type picker, deciding from the controller's metadata
 * whether the option is marked as the current type and whether it is greyed out with an
 * explanation. The parent stage calls Configure on each cell with the same controller, and
 * HandleClick passes the cell's type back to that stage. Disabling adds up: each blocking rule
 * calls SetDisabled, and the last one to run sets the hint text shown.
 */
using UnityEngine;
using CalveVan;
using TMPro;
using UnityEngine.UI;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;

public class DriverConnectionTypeModal_ConnectionTypeCell : MonoBehaviour
{
    /// <summary>
    /// The option this cell stands for; it picks which rules Configure applies and is the value
    /// sent back on click.
    /// </summary>
    public enum ConnectionType { Serial, Bridge, Peer, Network, Dynamixel }
    public ConnectionType connectionType;


    [SerializeField] GameObject disabledBGParent;

    /// <summary>
    /// Marker shown when this option matches the driver's current connection type.
    /// </summary>
    [SerializeField] GameObject currentTextHint;

    [SerializeField] GameObject disabledTextHintGO;
    [SerializeField] TextMeshProUGUI disabledTextHint;
    [SerializeField] CanvasGroup canvasGroup;
    /// <summary>
    /// Assigned only in Configure, so Configure must run before HandleClick.
    /// </summary>
    DriverConnectionTypeModal_TypeStage parentModalStage;

    public void Configure(CalveVan.SerialController controller, DriverConnectionTypeModal_TypeStage parentModalStage) {
        this.parentModalStage = parentModalStage;

        SerialControllerMetaData controllerMetaData = SerialCommsManager.Instance.GetMetaDataForController(controller);
        // Can be null; every read of the shared API metadata below is guarded against null.
        SharedCalveVanAPIMetaData calveVanAPIMetaData = controllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata;

        // Reset to the enabled look first, so a cell configured again does not keep an earlier
        // disabled state; any SetDisabled call below overrides this.
        disabledTextHintGO.SetActive(false);
        disabledBGParent.SetActive(false);
        canvasGroup.interactable = true;

        string statusDescription = string.Empty;


        switch (connectionType) {
            case ConnectionType.Serial:
                // Serial counts as current only when the serial link is not a relay bridge, and
                // the marker is hidden while a peer waits on its bridge to transition, because the
                // Peer case shows it then.
                currentTextHint.SetActive(controllerMetaData.communicationType == SerialCommunicationType.Serial && !controllerMetaData.IsRelayBridge());
                if(controllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata != null && controllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition) {
                    currentTextHint.SetActive(false);
                }
                break;
            case ConnectionType.Bridge:
                // A controller that is not live is always disabled here. When it is live but relay
                // support is missing or Unsupported, the text depends on
                // ModulesSetAtLeastOnceThisSession.
                currentTextHint.SetActive(controllerMetaData.communicationType == SerialCommunicationType.Serial && controllerMetaData.IsRelayBridge());
                if (!controller.IsLive) {
                    statusDescription = "Connect to this driver over USB to check if creating a wireless bridge is supported by the driver, or to enable that functionality.";
                    SetDisabled(statusDescription);
                }
                else if (calveVanAPIMetaData == null || calveVanAPIMetaData.relayType == SharedCalveVanAPIMetaData.RelayType.Unsupported) {
                    if (controllerMetaData.ModulesSetAtLeastOnceThisSession) {
                        statusDescription = "This driver has not reported that it is able to create a wireless bridge.";
                    }
                    else {
                        statusDescription = "Connect to this driver over USB to check if creating a wireless bridge is supported by the driver.";
                    }
                    SetDisabled(statusDescription);
                }
                break;
            case ConnectionType.Peer:
                // Same gating as Bridge, but the marker follows IsRelayPeer and is forced on
                // afterwards while the peer waits on its bridge.
                currentTextHint.SetActive(controllerMetaData.IsRelayPeer());
                if (!controller.IsLive) {
                    statusDescription = "Connect to this driver over USB to check if connecting to a wireless bridge is supported by the driver, or to enable that functionality.";
                    SetDisabled(statusDescription);
                }
                else if (controllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata == null || controllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.relayType == SharedCalveVanAPIMetaData.RelayType.Unsupported) {
                    if (controllerMetaData.ModulesSetAtLeastOnceThisSession) {
                        statusDescription = "This driver has not reported that it is able to connect to a wireless bridge.";
                    }
                    else {
                        statusDescription = "Connect to this driver over USB to check if connecting to a wireless bridge is supported by the driver.";
                    }
                    SetDisabled(statusDescription);
                }
                if (controllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata != null && controllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition) {
                    currentTextHint.SetActive(true);
                }
                break;
            case ConnectionType.Network:
                // Switching to Network is allowed only from plain Serial, so a driver already on
                // NetworkedSockets shows this cell as current and disabled at once.
                currentTextHint.SetActive(controllerMetaData.communicationType == SerialCommunicationType.NetworkedSockets);
                if(controllerMetaData.communicationType != SerialCommunicationType.Serial) {
                    statusDescription = "Set this driver back to USB Serial before changing to a network socket communication type";
                    SetDisabled(statusDescription);
                }
                break;
            case ConnectionType.Dynamixel:
                // Same rule as Network: Dynamixel can only be chosen from Serial.
                currentTextHint.SetActive(controllerMetaData.communicationType == SerialCommunicationType.Dynamixel);
                if (controllerMetaData.communicationType != SerialCommunicationType.Serial) {
                    statusDescription = "Set this driver back to USB Serial before changing to a DYNAMIXEL communication type";
                    SetDisabled(statusDescription);
                }
                break;
        }

        // Runs after the switch so that, for every cell type, a driver in an exported-animation
        // listen state is blocked and this message replaces any earlier hint.
        if(calveVanAPIMetaData != null) {
            if (calveVanAPIMetaData.listenState == SharedCalveVanAPIMetaData.ListenState.ExportedAnimationsOnly || calveVanAPIMetaData.listenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_Exported) {
                statusDescription = "Set this driver back to live control, and not \"Play Exported Aninations\" before changing communication type";
                SetDisabled(statusDescription);
            }
        }

    }

    /// <summary>
    /// Shows the hint and overlay and turns off CanvasGroup interaction so the cell's controls stop
    /// responding; only the next Configure turns them back on.
    /// </summary>
    void SetDisabled(string errorHint) {
        disabledTextHintGO.SetActive(true);
        disabledTextHint.text = errorHint;
        disabledBGParent.SetActive(true);
        canvasGroup.interactable = false;
    }

    /// <summary>
    /// Sends only the type; the stage holds the controller.
    /// </summary>
    public void HandleClick() {
        parentModalStage.HandleConnectionTypeCellClick(connectionType);
    }
}
