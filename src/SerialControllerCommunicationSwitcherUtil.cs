/*
 * Switches a serial controller between USB, wireless bridge, wireless peer, networked sockets and
 * Dynamixel by updating its metadata, queuing relay configuration commands and stopping the
 * controller where needed. Each public method reads the metadata from SerialCommsManager. Leaving
 * Dynamixel, or calling SetDynamixel, first refuses if an effector would be orphaned, then
 * HandleReassociation moves effectors. A peer switch takes two calls: BeginSetPeer marks the
 * controller as waiting, and FinalizeSetPeer queues the relay command carrying the bridge's MAC.
 * Some paths end without calling onComplete at all.
 */
using CalveVan;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using System;
using JalveVio.Core.Events;
using System.Collections.Generic;

public class SerialControllerCommunicationSwitcherUtil
{
    /// <summary>
    /// Optional; when it is null, Dispose does nothing.
    /// </summary>
    private Action<bool> onComplete;
    public SerialControllerCommunicationSwitcherUtil(Action<bool> onComplete)
    {
        this.onComplete = onComplete;
    }

    // set type
    public void SetUSB(SerialController controller) 
    {
        // Handles five cases in order: leaving sockets or Dynamixel; a relay bridge or peer, or a
        // serial driver whose relay type is peer; a peer still waiting on its bridge; a pending
        // switch back after reboot; and otherwise a notice that USB is already set.
        SerialControllerMetaData metadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
        SerialCommunicationType currentCommsType = metadata.communicationType;

        if (metadata.communicationType == SerialCommunicationType.Dynamixel)
        {
            // Checked only when leaving Dynamixel, since HandleReassociation then moves every
            // effector to another controller.
            if (WouldOrphan(controller))
            {
                ThrowOrphanError();
                Dispose(true);
                return;
            }
        }

        if (currentCommsType == SerialCommunicationType.NetworkedSockets || currentCommsType == SerialCommunicationType.Dynamixel)
        {
            // HandleReassociation is evaluated before SetCommunicationType runs, so it still sees
            // the old type; going from sockets to Serial it moves nothing and passes an empty
            // list.
            metadata.SetCommunicationType(SerialCommunicationType.Serial, true, HandleReassociation(controller, SerialCommunicationType.Serial));
            SerialCommsManager.Instance.StopController(controller);
            Dispose(true);
            return;
        }

        // if we're already on USB, check if we're doing a sequence of setting up wireless bridge AND this is the driver setting that up
        bool currentlyASetupBridgeDriver = false;
        if (metadata.communicationType == SerialCommunicationType.Serial && (metadata.communicationTypeMetaData.sharedSerialAPIMetadata != null && metadata.communicationTypeMetaData.sharedSerialAPIMetadata.relayType == SharedCalveVanAPIMetaData.RelayType.Peer))
        {
            currentlyASetupBridgeDriver = true;
        }

        // Bridges, peers and serial drivers partway to becoming a peer all return to USB through
        // relay token 0 or the two-step paths below, not by a type change alone.
        bool setUsbRelay = (metadata.IsRelayBridge() || metadata.IsRelayPeer()) || currentlyASetupBridgeDriver;

        if (setUsbRelay)
        {
            // This is the second pass of a two-step switch, flagged by an earlier SetUSB on a peer
            // that had finished its handshake. It clears the flag, sets Serial without moving
            // effectors, and returns without calling onComplete.
            if (metadata.communicationTypeMetaData.sharedSerialAPIMetadata.switchControllerToUSBSerialOnConfigSwitchComplete)
            {
                SerialCommsManager.Instance.StopController(controller);
                
                metadata.communicationTypeMetaData.sharedSerialAPIMetadata.switchControllerToUSBSerialOnConfigSwitchComplete = false;

                metadata.SetCommunicationType(SerialCommunicationType.Serial, false, new List<IHardwareEffector>());
                SerialCommsManager.Instance.StopController(controller);
                return;
            }
            else if (metadata.IsRelayPeer() || currentlyASetupBridgeDriver) // if this USB set is on the command switching it to Bridge, set it back to USB
            {
                if (!controller.IsHandshake) // wait until handshake is complete before changing relay, since checksum changes weren't immediately surfacing
                {
                    metadata.communicationTypeMetaData.sharedSerialAPIMetadata.switchControllerToUSBSerialOnReboot = true; // once we switch, this allows us to switch back to a relay bridge
                    // Here the type changes at once instead of through a queued command; the
                    // OnReboot flag set above is what the fourth case further down checks.
                    metadata.SetCommunicationType(SerialCommunicationType.Serial, true, HandleReassociation(controller, SerialCommunicationType.Serial));
                    EventsManager.Instance.SendEvent(new UIEvent_DriverConnectionTypeChanged(controller));
                    if (controller.IsLive)
                    {
                        SerialCommsManager.Instance.StopController(controller);
                    }

                    Dispose(false);
                    return;
                }
                else
                {
                    // The handshake is done, so this marks that the next SetUSB finishes the
                    // switch, then falls through to queue relay token 0.
                    metadata.communicationTypeMetaData.sharedSerialAPIMetadata.switchControllerToUSBSerialOnConfigSwitchComplete = true;
                }
            }

            var setRelaySelfCommandIntent = new CommandIntent_SetConfiguration(CommandIntent_SetConfiguration.ConfigurationType.Relay, controller);
            // Token 0 is the same value the reboot path below sends; SetBridge sends 1, and
            // FinalizeSetPeer sends 2 with the bridge MAC.
            setRelaySelfCommandIntent.SetRelayStateTokens(0);
            controller.AddPriorityCommand(setRelaySelfCommandIntent);
            EventsManager.Instance.SendEvent(new UIEvent_DriverConnectionTypeChanged(controller));
            
            Dispose(true);
            return;
        }



        // A controller flagged by BeginSetPeer but not yet finalized is taken back here: the flag
        // is cleared, the bridge indication ends and the controller stops.
        if (metadata.communicationTypeMetaData.sharedSerialAPIMetadata != null && metadata.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition)
        {
            metadata.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition = false;
            EventsManager.Instance.SendEvent(new UIEvent_BridgeIndicationEnd());
            SerialCommsManager.Instance.StopController(controller);
            Dispose(true);
            return;
        }

        if (metadata.communicationTypeMetaData.sharedSerialAPIMetadata != null && metadata.communicationTypeMetaData.sharedSerialAPIMetadata.switchControllerToUSBSerialOnReboot)
        {
            // switch back to USB mode
            var setRelaySelfCommandIntent = new CommandIntent_SetConfiguration(CommandIntent_SetConfiguration.ConfigurationType.Relay, controller);
            setRelaySelfCommandIntent.SetRelayStateTokens(0);
            controller.AddPriorityCommand(setRelaySelfCommandIntent);
            metadata.communicationTypeMetaData.sharedSerialAPIMetadata.switchControllerToUSBSerialOnReboot = false;
            // Returns without calling onComplete, as does the final "already on USB" notice.
            return;
        }

        GenericModalData modalData = new GenericModalData("Already on USB Connection Type", "This driver is already set to connect via a USB connection.");
        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
    }

    public void SetBridge(SerialController controller) 
    {
        // Acts by relay type. Bridge shows a notice. Unsupported, which is also the value when no
        // shared metadata exists, only logs. Peer or Disabled queues relay token 1. The first two
        // paths leave onComplete uncalled.
        SerialControllerMetaData metadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
        if (metadata.communicationType == SerialCommunicationType.Dynamixel)
        {
            if (WouldOrphan(controller))
            {
                ThrowOrphanError();
                Dispose(true);
                return;
            }
        }

        SharedCalveVanAPIMetaData.RelayType relayType = SharedCalveVanAPIMetaData.RelayType.Unsupported;
        if (metadata.communicationTypeMetaData.sharedSerialAPIMetadata != null)
        {
            relayType = metadata.communicationTypeMetaData.sharedSerialAPIMetadata.relayType;
        }

        if (relayType == SharedCalveVanAPIMetaData.RelayType.Bridge) // no change
        {
            GenericModalData modalData = new GenericModalData("Already Creating Wireless Bridge", "This driver is already set to create a wireless bridge.");
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
        }
        else if (relayType == SharedCalveVanAPIMetaData.RelayType.Unsupported)
        {
            UnityEngine.Debug.LogError("TODO! Can't switch to bridge, unsupported");
        }
        else if (relayType == SharedCalveVanAPIMetaData.RelayType.Peer || relayType == SharedCalveVanAPIMetaData.RelayType.Disabled) // switch comm mode and say so
        {
            // A pending peer setup from BeginSetPeer is dropped, and its indication ended, before
            // the bridge command is queued.
            if (metadata.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition)
            {
                metadata.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition = false;
                EventsManager.Instance.SendEvent(new UIEvent_BridgeIndicationEnd());
            }

            var setRelaySelfCommandIntent = new CommandIntent_SetConfiguration(CommandIntent_SetConfiguration.ConfigurationType.Relay, controller);
            setRelaySelfCommandIntent.SetRelayStateTokens(1);
            controller.AddPriorityCommand(setRelaySelfCommandIntent);

            // Any non-Serial type, including Relay, is reset to Serial; effectors move only when
            // leaving Dynamixel.
            if (metadata.communicationType != SerialCommunicationType.Serial)
            {
                metadata.SetCommunicationType(SerialCommunicationType.Serial, true, HandleReassociation(controller, SerialCommunicationType.Serial));
            }

            EventsManager.Instance.SendEvent(new UIEvent_DriverConnectionTypeChanged(controller));
            Dispose(true);
        }
    }

    public void BeginSetPeer(SerialController controller) 
    {
        // First half of the peer switch; it changes no communication type. For other relay types
        // it marks the controller as waiting for FinalizeSetPeer, restricts new outgoing commands
        // and reports false. SetUSB and SetBridge also clear the waiting flag.
        SerialControllerMetaData metadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
        SharedCalveVanAPIMetaData.RelayType relayType = SharedCalveVanAPIMetaData.RelayType.Unsupported;
        if (metadata.communicationTypeMetaData.sharedSerialAPIMetadata != null)
        {
            relayType = metadata.communicationTypeMetaData.sharedSerialAPIMetadata.relayType;
        }

        if (relayType == SharedCalveVanAPIMetaData.RelayType.Unsupported)
        {
            UnityEngine.Debug.LogError("TODO! Can't switch to peer, unsupported");
        }
        else if (relayType == SharedCalveVanAPIMetaData.RelayType.Peer) // no change
        {
            GenericModalData modalData = new GenericModalData("Already Connecting To Wireless Bridge", "This driver is already set to connect to a wireless bridge.");
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
        }
        else // switch comm mode and say so
        {
            // The shared metadata is non-null here, because a null one leaves relayType at
            // Unsupported.
            metadata.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition = true;
            controller.RestrictNewOutgoingCommands();

            Dispose(false);
        }
    }

    public void FinalizeSetPeer(SerialController controller, SerialController bridgeController)
    {
        // Second half of the peer switch, given the bridge to join. It sets the type to Relay
        // without moving effectors, queues a MAC request and relay token 2 with the bridge's MAC,
        // links the peer metadata to the bridge's, and clears the waiting flag.
        SerialControllerMetaData metadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
        if (metadata.communicationType != SerialCommunicationType.Relay)
        {
            metadata.SetCommunicationType(SerialCommunicationType.Relay, false, new List<IHardwareEffector>());
            EventsManager.Instance.SendEvent(new UIEvent_DriverConnectionTypeChanged(controller));
        }

        var requestMacCommand = new CommandIntent_RequestMACAddress(controller);
        controller.AddPriorityCommand(requestMacCommand);

        // Uses whatever MAC the bridge's metadata last recorded; nothing here requests or checks
        // it.
        var bridgeMAC = SerialCommsManager.Instance.GetMetaDataForController(bridgeController).communicationTypeMetaData.sharedSerialAPIMetadata.lastRecievedMACAddress;

        var bridgeToSetupCommandIntent = new CommandIntent_SetConfiguration(CommandIntent_SetConfiguration.ConfigurationType.Relay, controller);
        bridgeToSetupCommandIntent.SetRelayStateTokens(2, bridgeMAC);
        controller.AddPriorityCommand(bridgeToSetupCommandIntent);

        // The as-cast on the next line needs relay peer metadata; any other kind yields null, and
        // the assignment then throws.
        metadata.communicationTypeMetaData.sharedSerialAPIMetadata.ClearActiveRelayPeerId();

        (metadata.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata = SerialCommsManager.Instance.GetMetaDataForController(bridgeController);

        metadata.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition = false;

        Dispose(true);
    }

    /// <summary>
    /// Only calls onComplete. The flag is true on most finished paths, including refused orphan
    /// switches, and false after BeginSetPeer and after the SetUSB peer path taken before the
    /// handshake completes.
    /// </summary>
    private void Dispose(bool didSwitch)
    {
        if (onComplete != null)
        {
            onComplete(didSwitch);
        }
    }


    public void SetNetwork(SerialController controller)
    {
        // Once the orphan check passes, this switches even when the controller is already on
        // sockets, then stops the controller.
        SerialControllerMetaData metadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
        if (metadata.communicationType == SerialCommunicationType.Dynamixel)
        {
            if (WouldOrphan(controller))
            {
                ThrowOrphanError();
                Dispose(true);
                return;
            }
        }

        metadata.SetCommunicationType(SerialCommunicationType.NetworkedSockets, true, HandleReassociation(controller, SerialCommunicationType.NetworkedSockets));
        SerialCommsManager.Instance.StopController(controller);
        Dispose(true);
    }

    public void SetDynamixel(SerialController controller)
    {
        SerialControllerMetaData metadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
        // Checked even when already on Dynamixel, where HandleReassociation then moves nothing.
        if (WouldOrphan(controller))
        {
            ThrowOrphanError();
            Dispose(true);
            return;
        }


        metadata.SetCommunicationType(SerialCommunicationType.Dynamixel, true, HandleReassociation(controller, SerialCommunicationType.Dynamixel));
        SerialCommsManager.Instance.StopController(controller);
        Dispose(true);
    }

    private bool WouldOrphan(SerialController controller)
    {
        // True as soon as GetDefaultControllerForHardwareEffector, given this controller as its
        // third argument, returns null for any effector; an empty effector list gives false.
        SerialControllerMetaData metadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
        List<IHardwareEffector> associatedEffectors = metadata.Effectors;
        foreach (IHardwareEffector effector in associatedEffectors)
        {
            if (SerialCommsManager.Instance.GetDefaultControllerForHardwareEffector(effector, false, controller) == null)
            {
                return true;
            }
        }

        return false;
    }
    private void ThrowOrphanError()
    {
        // Shows a modal only; every caller follows it with Dispose(true) and a return.
        GenericModalData modalData = new GenericModalData("Cannot change driver type", "You cannot change this driver type, as it is the only driver that has a compatible communication type of it's associated motors and effectors. Delete those effectors or assign them to a new compatible driver to change this driver's type.");
        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
    }

    private List<IHardwareEffector> HandleReassociation(SerialController controller, SerialCommunicationType targetCommsType)
    {
        // Must run before the metadata's type changes, since it compares the current type with the
        // target. Every effector moves only when exactly one side is Dynamixel, as in Serial to
        // Dynamixel or Dynamixel to NetworkedSockets; Serial to NetworkedSockets moves none.
        SerialControllerMetaData metadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
        List<IHardwareEffector> movedEffectors = new List<IHardwareEffector>();

        // if we're switching to and from dynamixel, we need to change every effector
        if (metadata.communicationType == SerialCommunicationType.Dynamixel && targetCommsType != SerialCommunicationType.Dynamixel || 
            metadata.communicationType != SerialCommunicationType.Dynamixel && targetCommsType == SerialCommunicationType.Dynamixel)
        {
            movedEffectors.AddRange(metadata.Effectors);
        }
        
        foreach (var movedEffector in movedEffectors)
        {
            // Each moved effector deregisters, then registers with the default controller found
            // for it; the returned list goes to SetCommunicationType.
            movedEffector.DeregisterWithSerialController();
            movedEffector.RegisterWithSerialController(SerialCommsManager.Instance.GetDefaultControllerForHardwareEffector(movedEffector, false, controller));
        }

        return movedEffectors;
    }
}
