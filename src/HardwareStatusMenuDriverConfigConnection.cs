/*
 * Describes how one controller connects: a connection-type line, a status line from
 * DriverStatusDescriptionUtil, a status indicator and a firmware update button view. Configure
 * stores the controller, binds the indicator and the firmware view, and then draws, so it must run
 * before any event-driven redraw. While enabled, the panel redraws on status or module updates for
 * its controller. In a Bolt project it can also offer a button that switches the controller back
 * to USB.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using JalveVio.Bottango;

public class HardwareStatusMenuDriverConfigConnection : MonoBehaviour, IEventResponder
{
    private CalveVan.SerialController controller;

    [SerializeField]
    private TMPro.TextMeshProUGUI nameText;
    [SerializeField]
    private TMPro.TextMeshProUGUI connectionStatusText;
    [SerializeField]
    private ControllerStatusIndicator statusIndicator;
    [SerializeField]
    private HardwareMenuDriverUpdateFirmwareButtonView updateFirmwareButtonView;
    [SerializeField]
    GameObject boltResetToUSBButtonParent;

    private void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDisable()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void Configure(CalveVan.SerialController controller)
    {
        this.controller = controller;
        statusIndicator.Configure(controller, false);
        updateFirmwareButtonView.Configure(controller);

        Draw();
    }
    public void OnShowConnectionModalClicked()
    {
        EventsManager.Instance.SendEvent(new UIEvent_ShowDriverConnectionTypeModal(controller));
    }

    private void Draw()
    {
        string connectionTypeString = "Connection Type: ";
        var md = SerialCommsManager.Instance.GetMetaDataForController(controller);
        // The label is built onto a fixed prefix, and a communication type not listed here leaves
        // only the prefix.
        switch (md.communicationType)
        {
            case SerialCommunicationType.Serial:
                // A serial link that is a relay bridge is labelled as creating the wireless bridge
                // rather than as a plain USB connection.
                if (md.IsRelayBridge())
                {
                    connectionTypeString += "USB (Create Wireless Bridge)";
                    break;
                }
                else
                {
                    connectionTypeString += "USB Connection";
                }
                break;
            case SerialCommunicationType.Relay:
                connectionTypeString += "Connect to Wireless Bridge";
                // Relay metadata is read as relay peer metadata. The bridge's name is appended in
                // parentheses only when a bridge is associated, for example "Connect to Wireless
                // Bridge (Main)".
                if ((md.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata != null)
                {
                    connectionTypeString += " (" + (md.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata.Name + ")";
                }
                break;
            case SerialCommunicationType.NetworkedSockets:
                connectionTypeString += "Network Connection";
                break;
            case SerialCommunicationType.Dynamixel:
                connectionTypeString += "DYNAMIXEL via USB";
                break;
            default:
                break;
        }

        // The reset button depends on the whole setup rather than this row: it needs a Bolt
        // project, exactly one controller, and the default controller in UnmatchedPeerState.
        if(ProjectDefaults.Instance.BoltProject && 
            SerialCommsManager.Instance.GetAllControllers().Count == 1 && 
            SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).Status == SerialControllerStatus.UnmatchedPeerState)
        {
            boltResetToUSBButtonParent.SetActive(true);
        }
        else
        {
            boltResetToUSBButtonParent.SetActive(false);
        }

        nameText.text = connectionTypeString;

        connectionStatusText.text = DriverStatusDescriptionUtil.GetDriverStatus(controller, false);
    }

    public void HandleBoltResetToUSB()
    {
        // After the switcher is asked to move this controller to USB, the button is hidden at once
        // instead of waiting for the next Draw.
        SerialControllerCommunicationSwitcherUtil util = new SerialControllerCommunicationSwitcherUtil(null);
        util.SetUSB(this.controller);

        boltResetToUSBButtonParent.gameObject.SetActive(false);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ControllerStatusChanged controllerStatusChanged)
        {
            if (controllerStatusChanged.serialController == this.controller)
            {
                Draw();
            }
        }
        else if (baseEvent is UIEvent_ControllerModulesUpdated controllerModulesUpdated)
        {
            if (controllerModulesUpdated.serialController == this.controller)
            {
                Draw();
            }
        }
    }
}
