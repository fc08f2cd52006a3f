/*
 * Hosts the connection-type cells of the modal: Configure hands the controller and this stage to
 * every cell, and a cell click comes back through HandleConnectionTypeCellClick. That method asks
 * a switcher utility to apply the chosen type to the stored controller, then hides the modal.
 */
using System.Collections.Generic;
using UnityEngine;
using CalveVan;
using TMPro;
using UnityEngine.UI;
using JalveVio.Bottango;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

public class DriverConnectionTypeModal_TypeStage : MonoBehaviour
{

    [SerializeField] List<DriverConnectionTypeModal_ConnectionTypeCell> cells = new List<DriverConnectionTypeModal_ConnectionTypeCell>();

    CalveVan.SerialController controller;
    DriverConnectionTypeModal connectionModal;

    public void Configure(CalveVan.SerialController controller, DriverConnectionTypeModal connectionModal) {
        this.controller = controller;
        this.connectionModal = connectionModal;

        foreach(var cell in cells) {
            cell.Configure(controller, this);
        }
    }



    public void HandleConnectionTypeCellClick(DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType connectionType) {
        // A new switcher, built with a null argument, is made for each click; Configure must have
        // run so that controller is set.
        SerialControllerCommunicationSwitcherUtil switcherUtil = new SerialControllerCommunicationSwitcherUtil(null);

        // Peer starts with BeginSetPeer while the other types use Set calls.
        switch (connectionType) {
            case DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType.Serial:
                switcherUtil.SetUSB(controller);
                break;
            case DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType.Bridge:
                switcherUtil.SetBridge(controller);
                break;
            case DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType.Peer:
                switcherUtil.BeginSetPeer(controller);
                break;
            case DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType.Network:
                switcherUtil.SetNetwork(controller);
                break;
            case DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType.Dynamixel:
                switcherUtil.SetDynamixel(controller);
                break;
        }
        // Sent after every click, whichever type was chosen.
        EventsManager.Instance.SendEvent(new UIEvent_HideDriverConnectionTypeModal());
    }
}
