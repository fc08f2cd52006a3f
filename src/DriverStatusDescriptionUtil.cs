/*
 * Turns a driver controller's connection status into the sentence shown to the user.
 * GetDriverStatus reads the controller's metadata from the comms manager, optionally swaps in the
 * status of a relay peer's secondary USB port, then picks the text by status. Several statuses
 * change their text by communication type, port strategy, relay role or project kind. Statuses
 * with no case of their own fall back to a text that names the enum value.
 */
using CalveVan;
using JalveVio.Bottango;

public static class DriverStatusDescriptionUtil
{
    /// <summary>
    /// secondaryStatus asks for the peer's secondary port status instead of the main one. It only
    /// has an effect when the communication metadata is relay peer metadata; otherwise the main
    /// status is described.
    /// </summary>
    public static string GetDriverStatus(CalveVan.SerialController controller, bool secondaryStatus = false) {
        SerialControllerMetaData controllerMetaData = SerialCommsManager.Instance.GetMetaDataForController(controller);
        // Can be null; the branches that read it through this variable check it first, and when it
        // is null and no other branch applies, the returned text stays empty.
        USBPortConnectionMetaData usbMetaData = controllerMetaData.communicationTypeMetaData.portConnectionMetaData;
        SerialControllerStatus status = controllerMetaData.Status;

        string statusDescription = "";


        // Filled only in the secondary case and read only by the SecondaryPortClosed and
        // SecondaryPortOpened texts; if those statuses come from the main status, the port part of
        // the sentence is empty.
        string peerPortString = string.Empty;
        if (secondaryStatus && controllerMetaData.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData) {
            status = (controllerMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).lastSecondaryPortStatus;
            peerPortString = (controllerMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).lastSecondarySerialPort;
        }

        switch (status) {
            case SerialControllerStatus.NoPort:
                // BoltProject is checked before the communication type, so in such a project every
                // NoPort reads as a search for a board. The default board name is replaced only
                // for the NamedBoard strategy, and the SOLAR check runs first: a search list
                // holding both SOLAR and NOVA gets the SOLAR name.
                if (ProjectDefaults.Instance.BoltProject) {
                    string boardString = "Bottango Kit driver";
                    if(usbMetaData != null && usbMetaData.portStrategy == USBPortConnectionMetaData.PortStrategy.NamedBoard) {
                        if (usbMetaData.searchNamedBoards.Contains("SOLAR")) {
                            boardString = "Bottango Solar";
                        } else if (usbMetaData.searchNamedBoards.Contains("NOVA")) {
                            boardString = "Bottango Nova";
                        }
                        
                    }
                    statusDescription = "Searching for a "+ boardString + " to connect to... Make sure you've plugged it in via USB.";
                }
                else if (controllerMetaData.communicationType == SerialCommunicationType.Dynamixel) {
                    // Gives the same text as BadExactPort, since a Dynamixel driver's ports are
                    // chosen by hand.
                    statusDescription = "Select a port to connect to.";
                }
                else if(controllerMetaData.IsRelayBridge()) {
                    // A relay bridge reports its exact search path, read directly from
                    // portConnectionMetaData rather than through usbMetaData.
                    statusDescription = "Could not find a port with the path "+ controllerMetaData.communicationTypeMetaData.portConnectionMetaData.SearchExactPath;
                }
                else if (usbMetaData != null) {
                    // For other USB drivers the text follows the port strategy: Select names the
                    // exact path and Search names the query. Any other strategy leaves the text
                    // empty.
                    if (usbMetaData.portStrategy == USBPortConnectionMetaData.PortStrategy.Select) {
                        statusDescription = "Could not find a port with the path: " + usbMetaData.SearchExactPath + ".";
                    }
                    else if (usbMetaData.portStrategy == USBPortConnectionMetaData.PortStrategy.Search) {
                        statusDescription = "No available ports contain the query: " + usbMetaData.SearchQuery + ".";
                    }
                }
                break;
            case SerialControllerStatus.MasterNotLive:
                // A fixed text that does not depend on this driver's metadata.
                statusDescription = "Master is not live. All drivers are disabled until master is turned back on.";
                break;
            case SerialControllerStatus.ControllerNotLive:
                statusDescription = "Not Live. Toggle the \"Driver Live\" option to enable this driver.";
                break;
            case SerialControllerStatus.BadExactPort:
                statusDescription = "Select a port to connect to.";
                break;
            case SerialControllerStatus.CollidedController:
                statusDescription = "This driver attempted to connect to a port already in use by another driver.";
                break;
            case SerialControllerStatus.CollidedQuery:
                statusDescription = "This driver's search query would result in multiple drivers attempting to connect to the same port. Please make your port name query more specific.";
                break;
            case SerialControllerStatus.EmptyQuery:
                statusDescription = "Input a query to serach for a matching port.";
                break;
            case SerialControllerStatus.MultipleQueryHits:
                // Any type other than Serial gets a generic sentence. A Serial driver names its
                // exact path or its query, as under NoPort, and other strategies leave the text
                // empty.
                if (controllerMetaData.communicationType != SerialCommunicationType.Serial) {
                    statusDescription = "There are multiple possible ports for the query. Please create a more specific query.";
                }
                else if (usbMetaData != null) {
                    if (usbMetaData.portStrategy == USBPortConnectionMetaData.PortStrategy.Select) {
                        statusDescription = "There are multiple possible ports for the query: " + usbMetaData.SearchExactPath + ". Please create a more specific query.";
                    }
                    else if (usbMetaData.portStrategy == USBPortConnectionMetaData.PortStrategy.Search) {
                        statusDescription = "There are multiple possible ports for the query: " + usbMetaData.SearchQuery + ". Please create a more specific query.";
                    }
                }
                break;
            case SerialControllerStatus.WaitingForHandshake:
                // For a relay peer the bridge is checked in steps: a missing bridge, a bridge
                // without shared API metadata, and a bridge whose relay type is not Bridge each
                // give their own message. Only a bridge that passes all three yields the waiting
                // text naming it.
                if (controllerMetaData.IsRelayPeer()) {
                    var bridge = controllerMetaData.GetBridgeController();
                    if(bridge == null) {
                        statusDescription = "Faulty Configuration: Missing bridge controller for this peer. Please reset all devices and resetup the connection in Bottango.";
                    }
                    else {
                        var bridgeMetaData = SerialCommsManager.Instance.GetMetaDataForController(bridge);
                        if (bridgeMetaData.communicationTypeMetaData.sharedSerialAPIMetadata == null) {
                            statusDescription = "Faulty Configuration: Bridge misconfigured, not Bottango serial api. Please reset all devices and resetup the connection in Bottango.";
                        }
                        else if (bridgeMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.relayType != SharedCalveVanAPIMetaData.RelayType.Bridge) {
                            statusDescription = "Bridge \"" + bridge.Name + "\" is not currently set up in hardware to create connections. Please set this driver to not live, then reset connection type on the Bridge to \"Create a Bridge\"";
                        }
                        else {
                            statusDescription = "Waiting to recieve handshake back from driver, via wireless bridge \"" + controllerMetaData.GetBridgeController().Name + "\"...";
                        }
                    }
                }
                else {
                    // Non-peer drivers wait on the port they opened.
                    statusDescription = "Port" + controllerMetaData.LastOpenedPort + " was opened, waiting to recieve handshake back from driver...";
                }
                break;
            case SerialControllerStatus.WaitingForNetworkConnection:
                // Uses LastOpenedPort, like the handshake wait above.
                statusDescription = "Port" + controllerMetaData.LastOpenedPort + " was opened, waiting to recieve a network connection request.";
                break;
            case SerialControllerStatus.NotAcceptingCommands:
                // Describes the driver itself playing back baked animations;
                // BridgeNotAcceptingCommands below covers a driver reached through a bridge in
                // that mode.
                statusDescription = "This driver is set to playback baked animations in code, and will ignore most commands from Bottango. You can still watch the log, but you cannot send any commands to animate from this app. Switch back to live control to make changes or control using this app.";
                break;


            case SerialControllerStatus.BridgeNotAcceptingCommands:
                statusDescription = "This driver is connected to a wireless bridge, and that wireless bridge is set to play exported animations. This driver will recieve animation data from the wireless bridge instead of Bottango. To make changes, you can switch the bridge back to live control, or set this driver back to connect using usb.";
                break;
            case SerialControllerStatus.Resetting:
                statusDescription = "The device reset. Attempting to re-open communication.";
                break;
            case SerialControllerStatus.HandshakeTimedOut:
                // A peer's timeout means the bridge never found it, so no port is named; other
                // drivers get the port and advice on uploading driver code.
                if (controllerMetaData.IsRelayPeer()) {
                    statusDescription = "This driver was not found by the wireless bridge. Check that this driver is powered on and correctly configured to connect to a wireless bridge in this project.";
                }
                else {
                    statusDescription = "Port " + controllerMetaData.LastOpenedPort + " was opened, but could not connect. This is most likely due to Bottango driver code not running on the driver connected to this port. You can install it using the \"Upload Bottango Driver\" button above or manually using the instructions and code included in the downloaded Bottango folder.";
                }
                break;
            case SerialControllerStatus.HandshakeTimedOut_PeerSecondaryOpen:
                // Used when the peer timed out but its logging USB port is open, so the text also
                // points to switching back to USB Serial.
                statusDescription = "This driver was not found by the wireless bridge. Check that this driver is powered on and correctly configured to connect to a wireless bridge in this project. \n\n The logging usb serial port was opened. To connect to this driver over USB instead, use the \"Change Communication Type\" button to switch back to USB Serial.";
                break;
            case SerialControllerStatus.BadVersion:
                // The required version in both texts must stay equal to the string
                // HardwareArduinoLoader.GetUploadValidState compares against. Peers are told to
                // switch to USB first, while others are pointed to the upload button.
                if (controllerMetaData.IsRelayPeer()) {
                    statusDescription = "Port " + controllerMetaData.LastOpenedPort + " was opened, and handshake attempted, but driver has the wrong version. Version required: 0.8.0d1. Version recieved: " + controllerMetaData.DriverVersion + ". Switch this driver back to communicate over USB instead of through a wireless bridge in order to update it.";
                }
                else {
                    statusDescription = "Port " + controllerMetaData.LastOpenedPort + " was opened, and handshake attempted, but driver has the wrong version. Version required: 0.8.0d1. Version recieved: " + controllerMetaData.DriverVersion + ". You can update it using the \"Upload Bottango Driver\" button above, or manually using the instructions and code included in the downloaded Bottango folder.";
                }
                break;
            case SerialControllerStatus.Connected:
                // Peers name their bridge. Other drivers name LastSuccessfulPort rather than
                // LastOpenedPort, and a relay bridge gets one more sentence appended.
                if (controllerMetaData.IsRelayPeer()) {
                    statusDescription = "Success! Connected via wireless bridge \"" + controllerMetaData.GetBridgeController().Name + "\" and handshake established with driver version " + controllerMetaData.DriverVersion + ".";
                }
                else {
                    statusDescription = "Success! Port " + controllerMetaData.LastSuccessfulPort + " was opened, and handshake established with driver version " + controllerMetaData.DriverVersion + ".";
                    if (controllerMetaData.IsRelayBridge()) {
                        statusDescription += " Creating Wireless Bridge.";
                    }
                }
                break;
            case SerialControllerStatus.CantOpenPort:
                // CantOpenPort, CommandUndelivered, BridgeHasPeerError and MiscError all embed
                // errorString from the metadata.
                statusDescription = "Unable to open port " + controllerMetaData.LastOpenedPort + ": " + controllerMetaData.errorString + ".";
                break;
            case SerialControllerStatus.PortIsBusy:
                statusDescription = "Unable to open port " + controllerMetaData.LastOpenedPort + ": the port is busy. Make sure you don't have any other instances of Bottango open, or other serial applications like a serial monitor. You can also try unplugging and replugging in your device.";
                break;
            case SerialControllerStatus.CommandUndelivered:
                statusDescription = "Set not live due to unable to deliver command, with error: " + controllerMetaData.errorString + ".";
                break;
            case SerialControllerStatus.BridgeHasPeerError:
                statusDescription = "Set not live due to an error occuring on a connected peer: " + controllerMetaData.errorString + ".";
                break;
            case SerialControllerStatus.PeerWasLost:
                statusDescription = "This peer was connected, but then the bridge lost connection to it.";
                break;
            case SerialControllerStatus.PortStillClosing:
                statusDescription = "waiting on port to close: " + controllerMetaData.LastOpenedPort;
                break;
            case SerialControllerStatus.MiscError:
                statusDescription = "Set not live due to error: " + controllerMetaData.errorString + ".";
                break;
            case SerialControllerStatus.Uploading:
                // Uploading is the status HardwareArduinoLoader.Upload sets before it starts
                // writing firmware.
                statusDescription = "Uploading driver to device. This may take some time, do not disconnect, quit Bottango, or navigate away from this menu until it is complete.";
                break;
            case SerialControllerStatus.UploadingSuccess:
                statusDescription = "Successfully uploaded driver. Reconnecting...";
                break;
            case SerialControllerStatus.UploadFailed:
                statusDescription = "Failed to upload the driver (check the log tab for more details). Are you sure you selected the right hardware type (Uno, mega, etc.)? Please unplug and replug in the driver before trying again. You may also use the instructions and driver code included in the downloaded Bottango folder to manually compile and upload the hardware driver.";
                break;
            case SerialControllerStatus.BridgeNotConnected:
                // Fixed text sending the user either to connect the bridge first or to switch back
                // to USB.
                statusDescription = "The bridge for this driver is not currently connected. Please connect to the bridge first, and then enable this driver to connect to it wirelessly. Or to connect to it over USB, use the \"Change Connection Type\" button to switch back to USB connection.";
                break;
            case SerialControllerStatus.UnmatchedPeerState:
                // The two texts differ only in which button the user is sent to.
                if(ProjectDefaults.Instance.BoltProject) {
                    statusDescription = "The driver has been successfully connected to via USB, but it is currently configured in hardware to connect to a wireless bridge. To use this driver in this project, you will need to re-setup the wireless connection in this project, or use the \"Reset To USB\" button to revert it back to a USB connection.";
                }
                else {
                    statusDescription = "The driver has been successfully connected to via USB, but it is currently configured in hardware to connect to a wireless bridge. To use this driver in this project, you will need to re-setup the connection to your driver with the \"Change Connection Type\" button.";
                }
                break;
            case SerialControllerStatus.NoMatchingUID:
                // NoMatchingUID is a search still in progress; NoIDForSearch means there is no ID
                // to search with yet.
                statusDescription = "Searching for a connected port with a driver that has the matching unique ID...";
                break;
            case SerialControllerStatus.NoIDForSearch:
                statusDescription = "This driver has not yet recieved an ID to search for. If your hardware supports reporting a unique ID, connect to the driver via manual port selection (\"Select a Port\" or \"Search For Port\") at least once, to recieve a unique ID, before reselecting the \"Search For ID\" option.";
                break;
            case SerialControllerStatus.NoBridge:
                // NoBridge means none is selected; NoBridgeInProject, below, means the project has
                // none to choose from.
                statusDescription = "This driver is set to connect to a wireless bridge, but no bridge has been selected. Select a wireless bridge to connect through.";
                break;
            case SerialControllerStatus.BridgeBadVersion:
                statusDescription = "This driver is set to connect to a wireless bridge, but the wireless bridge needs to update. Use the \"Upload Bottango Driver\" button on the wireless bridge before connecting to this driver.";
                break;
            case SerialControllerStatus.NoBridgeInProject:
                statusDescription = "This driver is set to connect to a wireless bridge, but no bridge has been selected and there are none in this project. Set up at least one other driver as a wireless bridge, the set this driver to communicate through it.";
                break;
            case SerialControllerStatus.SecondaryPortClosed:
                // Both secondary port texts depend on peerPortString being filled above.
                statusDescription = "USB Port " + peerPortString + " was closed for this controller";
                break;
            case SerialControllerStatus.SecondaryPortOpened:
                statusDescription = "USB Port " + peerPortString + " was opened for this controller";
                break;
            default:
                // Names the enum value, so a status with no case of its own still shows something
                // readable; for example, a status Foo shows "Unset status description - Foo".
                statusDescription = "Unset status description - "+ status.ToString();
                break;
        }
        return statusDescription;
    }
}
