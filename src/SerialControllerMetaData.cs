/*
 * Describes one hardware controller, both for saving and for the running session. The concrete
 * class of communicationTypeMetaData determines the communicationType property. Members marked
 * JsonProperty persist, while JsonIgnore members such as status, autoconnect flags, driver version
 * and errors last only for the session. SetCommunicationType swaps in a new metadata object and
 * passes the shared API settings across, optionally recording an undo step. HandleModulesSet
 * copies driver-reported capabilities into the shared settings and marks this session as having
 * received them, and IsRelayBridge depends on that mark. The Generate methods build connection,
 * loop and command configurations, and many of their values are closures that read this metadata
 * at the moment they are called.
 */
using CalveVan;
using System.Collections.Generic;
using System;
using JalveVio.Bottango.Articulation;
using Newtonsoft.Json;
using JalveVio.Bottango;
using Random = UnityEngine.Random;

public class SerialControllerMetaData
{

    /// <summary>
    /// 0x7530 is 30000. GenerateConfiguration passes it as the time-sync interval argument of
    /// SerialControllerConfiguration.
    /// </summary>
    private const int DEFAULT_TIME_SYNC_INTERVAL = 0x7530;

    [JsonProperty]
    public string Name = string.Empty;

    [JsonProperty]
    public string LastSuccessfulPort = string.Empty;

	/// <summary>
	/// AddEffector never adds the same effector twice. ValidateEffectors and Sanitize remove
	/// entries that no longer exist in the project.
	/// </summary>
	[JsonProperty]
    public List<IHardwareEffector> Effectors = new List<IHardwareEffector>();

    /// <summary>
    /// The concrete class of this object decides communicationType. SetCommunicationType replaces
    /// it with a new object rather than changing it in place.
    /// </summary>
    [JsonProperty]
    public ICommunicationTypeMetaData communicationTypeMetaData;

    [JsonProperty]
    public bool LiveOnLaunch;

    [JsonIgnore]
    public SerialCommunicationType communicationType
    {
        get
        {
            // A null metadata object, or a class not listed below, is treated as Serial.
            if(communicationTypeMetaData == null)
            {
                return SerialCommunicationType.Serial;
            }

            switch(communicationTypeMetaData) 
            {
                case SerialCommunicationType_USBSerial_MetaData:                
                    return SerialCommunicationType.Serial;
                case SerialCommunicationType_RelayPeer_MetaData:                    
                    return SerialCommunicationType.Relay;
                case SerialCommunicationType_Networked_MetaData:
                    return SerialCommunicationType.NetworkedSockets;
                case SerialCommunicationType_Dynamixel_MetaData:
                    return SerialCommunicationType.Dynamixel;
                default:
                    return SerialCommunicationType.Serial;
            }
        }
    }

    [JsonIgnore]
    public SerialControllerStatus Status { get; set; }

    [JsonIgnore]
    public bool AutoconnectPaused;

    /// <summary>
    /// Only DisableAutoreconnect and EnableAutoreconnect change this value.
    /// </summary>
    [JsonIgnore]
    public bool AutoconnectDisabled { get; private set; }

    [JsonIgnore] 
    public bool DriverVersionGood;

    [JsonIgnore]
    public string errorString = string.Empty;

    [JsonIgnore] 
    public string DriverVersion = string.Empty;

    /// <summary>
    /// HandleModulesSet sets this to true. Until then, IsRelayBridge uses the saved wasRelayBridge
    /// flag instead of the live relay type.
    /// </summary>
    [JsonIgnore]
    public bool ModulesSetAtLeastOnceThisSession { get; private set; }

    [JsonIgnore]
    public string LastOpenedPort = string.Empty;


    /// <summary>
    /// Used for a newly created controller. It starts live on launch, has no port, and shows "None"
    /// as its last port. Its USB serial metadata has default shared and port settings because both
    /// constructor arguments are null. The parameterless constructor below keeps only the field
    /// initializers, so communicationTypeMetaData stays null and LiveOnLaunch stays false.
    /// </summary>
    public SerialControllerMetaData(string Name) 
    {
        this.Name = Name;
        LiveOnLaunch = true;
        Effectors = new List<IHardwareEffector>();
        Status = SerialControllerStatus.NoPort;
        AutoconnectPaused = false;
        AutoconnectDisabled = false;        
        LastSuccessfulPort = "None";
        communicationTypeMetaData = new SerialCommunicationType_USBSerial_MetaData(null, null);
    }

    public SerialControllerMetaData() { }

    /// <summary>
    /// Returns without doing anything when the type is already the requested one. When
    /// registerCommandState is true, the undo state captures the old type and the old metadata
    /// object before the swap, and the new type and object are filled in afterwards.
    /// </summary>
    public void SetCommunicationType(SerialCommunicationType communicationType, bool registerCommandState, List<IHardwareEffector> deasscoatedEffectors) 
    {
        if(this.communicationType == communicationType) 
        {
            return;
        }

        //StudioUndo handling
        ControllerCommunicationTypeChangedCommandState commandState = null;
        if(registerCommandState)
        {
            commandState = new ControllerCommunicationTypeChangedCommandState(SerialCommsManager.Instance.GetControllerForMetadata(this), this.communicationType, this.communicationTypeMetaData, deasscoatedEffectors);
        }

        // These are read from the current object before the switch replaces it, so the new
        // metadata keeps the same shared settings instance. Only the Serial and Relay cases pass
        // the port settings on as well.
        SharedCalveVanAPIMetaData prevSharedMetaData = communicationTypeMetaData.sharedSerialAPIMetadata;
        USBPortConnectionMetaData prevPortMetaData = communicationTypeMetaData.portConnectionMetaData;
        switch (communicationType)
        {
            case SerialCommunicationType.Serial:                
                communicationTypeMetaData = new SerialCommunicationType_USBSerial_MetaData(prevSharedMetaData, prevPortMetaData);
                break;
            case SerialCommunicationType.NetworkedSockets:
                communicationTypeMetaData = new SerialCommunicationType_Networked_MetaData(prevSharedMetaData);
                break;
            case SerialCommunicationType.Dynamixel:
                communicationTypeMetaData = new SerialCommunicationType_Dynamixel_MetaData(prevSharedMetaData);
                break;
            case SerialCommunicationType.Relay:
                communicationTypeMetaData = new SerialCommunicationType_RelayPeer_MetaData(prevSharedMetaData, prevPortMetaData);
                break;
        }

        // commandState is non-null here because the same flag created it above.
        if (registerCommandState)
        {
            commandState.newCommunicationType = communicationType;
            commandState.newCommsMetadata = communicationTypeMetaData;
            StudioUndo.Instance.RegisterCommandState(commandState);
        }
    }

    public void AddEffector(IHardwareEffector effector)
    {
        // A mismatched effector only logs an error and is still added below.
        if (!CanRegisterEffector(effector))
        {
            UnityEngine.Debug.LogError("Attempting to associate an effector with an invalid serial controller");
        }
        // The duplicate check makes adding the same effector twice a no-op.
        if (!Effectors.Contains(effector))
        {
            Effectors.Add(effector);
        }
    }

    public void RemoveEffector(IHardwareEffector effector)
    {
        if (Effectors.Contains(effector))
        {
            Effectors.Remove(effector);
        }
    }

    /// <summary>
    /// Drops part effectors that PartDepot no longer lists and media effectors that MediaManager no
    /// longer lists. Other effector kinds are left alone. Removals are collected first and applied
    /// after the loop, because changing a List during foreach throws InvalidOperationException.
    /// </summary>
    public void ValidateEffectors()
    {
        List<IHardwareEffector> effectorsToRemove = new List<IHardwareEffector>();
        foreach (IHardwareEffector effector in Effectors)
        {
            if (effector is EffectorPart && !PartDepot.Instance.GetAllParts().Contains(effector as Part))
            {
                effectorsToRemove.Add(effector);
                UnityEngine.Debug.LogWarning("invalid part effector found in controller meta data: " + (effector as Part).Name);
            }
            else if(effector is BotMediaEffector && !MediaManager.Instance.GetAllMediaEffectors().Contains(effector as BotMediaEffector))
			{
                effectorsToRemove.Add(effector);
                UnityEngine.Debug.LogWarning("invalid media effector found in controller meta data: " + (effector as BotMediaEffector).GetName());
            }
        }

        foreach(IHardwareEffector effector in effectorsToRemove)
        {
            RemoveEffector(effector);
        }
    }

    /// <summary>
    /// Removes every effector that is not in projectEffectors and logs one warning per removal
    /// under this controller's name. It returns true only if something was removed, so for example
    /// two stale effectors give true and none gives false.
    /// </summary>
    public bool Sanitize(List<IHardwareEffector> projectEffectors)
    {
        List<IHardwareEffector> effectorsToRemove = new List<IHardwareEffector>();
        foreach (IHardwareEffector effector in Effectors)
        {
            if (!projectEffectors.Contains(effector))
            {
                LogManager.Instance.LogWarning("Sanitize controller effector " + Name);
                effectorsToRemove.Add(effector);
            }
        }
        foreach (IHardwareEffector effector in effectorsToRemove)
        {
            RemoveEffector(effector);
        }
        return effectorsToRemove.Count > 0;
    }

    /// <summary>
    /// The delegates capture this object, so each call reads the current metadata rather than a
    /// copy taken now. When the shared settings are null, the peer id delegate returns null and
    /// isRelayBridge returns false, because null never equals Bridge. The hardware filter accepts
    /// every configuration.
    /// </summary>
    public SerialControllerConfiguration GenerateConfiguration()
    {
        Func<string> nameFunc = () => { return Name; };
        Func<int?> relayPeerDriverIdFunc = () => { return this.communicationTypeMetaData.sharedSerialAPIMetadata?.activeRelayPeerId; };
        Action clearPeerDriverIdFunc = () => { this.communicationTypeMetaData.sharedSerialAPIMetadata?.ClearActiveRelayPeerId(); };
        Func<CalveVan.ISerialHardwareConfiguration, bool> hardwareFilter = (ISerialHardwareConfiguration config) => { return true; };
        Func<bool> isRelayBridge = () => { return this.communicationTypeMetaData.sharedSerialAPIMetadata?.relayType == SharedCalveVanAPIMetaData.RelayType.Bridge; };
        // Works for any controller passed in, not just this one, by looking up that controller's
        // own metadata. It returns null when there is no metadata or no shared settings.
        Func<SerialController, byte[]> getMAC = (SerialController controller) => {
            SerialControllerMetaData matchingMetadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
            if(matchingMetadata == null || matchingMetadata.communicationTypeMetaData.sharedSerialAPIMetadata == null) 
            {
                return null;
            }
            return matchingMetadata.communicationTypeMetaData.sharedSerialAPIMetadata.lastRecievedMACAddress;
        };

        SerialControllerConfiguration controllerConfig
            = new SerialControllerConfiguration(nameFunc, hardwareFilter, relayPeerDriverIdFunc, clearPeerDriverIdFunc, getMAC, isRelayBridge, DEFAULT_TIME_SYNC_INTERVAL);

        return controllerConfig;
    }

    /// <summary>
    /// The display name depends on the runtime type of the start arguments. A networked port of
    /// 8080 shows "8080", a relay shows "Relay to " followed by the bridge controller's name, and
    /// null or any other type shows "no port", because type patterns never match null.
    /// </summary>
    public SerialControllerLoopConfiguration GenerateLoopConfiguration(IBridgeStartArguments bridgeStartArguments)
    {
        SerialControllerLoopConfiguration config = new SerialControllerLoopConfiguration();
        config.BridgeStartArguments = bridgeStartArguments;
        config.serialCommunicationType = this.communicationType;

        switch(bridgeStartArguments)
        {
            case BridgeStartArguments_Serial:
                config.portDisplayName = (bridgeStartArguments as BridgeStartArguments_Serial).portName;
                break;
            case BridgeStartArguments_Networked:
                config.portDisplayName = (bridgeStartArguments as BridgeStartArguments_Networked).port.ToString();
                break;
            case BridgeStartArguments_Dynamixel:
                config.portDisplayName = (bridgeStartArguments as BridgeStartArguments_Dynamixel).portName;
                break;
            case BridgeStartArguments_Relay:
                config.portDisplayName = "Relay to " + (config.BridgeStartArguments as BridgeStartArguments_Relay).bridgeController.Name;
                break;
            default:
                config.portDisplayName = "no port";
                break;
        }        

        return config;
    }

    /// <summary>
    /// Serial, NetworkedSockets and Relay share one configuration for this API. Most of its values
    /// are copied now, but buffer size, maximum command length and sync-curve permission are
    /// delegates that read the shared settings on each call, so they pick up later HandleModulesSet
    /// updates. Dynamixel gets its own configuration, and any other type returns null.
    /// </summary>
    public ICommandConfiguration GenerateCommandConfiguration(SerialController controller, bool isExport)
    {
        ICommandConfiguration commandConfig = null;
        switch (this.communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
                CommandConfiguration_CalveVanAPI bottangoApiConfig = new CommandConfiguration_CalveVanAPI();
                bottangoApiConfig.GetLastSyncTime = () => { return controller.GetLastTimeSyncMS(); };
                bottangoApiConfig.curveSignalPrecision = this.communicationTypeMetaData.sharedSerialAPIMetadata.driverSignalPrecision;
                bottangoApiConfig.CurveMovementMultiplier = this.communicationTypeMetaData.sharedSerialAPIMetadata.compressedIntMax;
                bottangoApiConfig.DriverCurveStrategy = this.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy;
                bottangoApiConfig.InstantOnlyTargetHz = this.communicationTypeMetaData.sharedSerialAPIMetadata.targetInstantHz;     
                bottangoApiConfig.IncludeJITTimeStamps = this.communicationTypeMetaData.sharedSerialAPIMetadata.includeJITTimeStamps;                
                bottangoApiConfig.CurvesBufferSize = () => { return this.communicationTypeMetaData.sharedSerialAPIMetadata.curvesBufferSize; };
                bottangoApiConfig.MaxCurveLeadTimeMS = this.communicationTypeMetaData.sharedSerialAPIMetadata.MaxCurveLeadTimeMS;
                bottangoApiConfig.MaxCommandLength = () => { return this.communicationTypeMetaData.sharedSerialAPIMetadata.maxMessageLength; };
                bottangoApiConfig.TrySyncronizeCurveWrites = () => { return this.communicationTypeMetaData.sharedSerialAPIMetadata.allowSyncCurves; };
                // Export turns off instant curves and sync-time offsets whatever the saved
                // settings say. Live use takes both from the shared settings.
                if(isExport)
                {
                    bottangoApiConfig.allowInstantCurves = false; //we don't export live instant curves as their own thing
                    bottangoApiConfig.offsetCurvesFromLastSync = false;
                }
                else
                {
                    bottangoApiConfig.allowInstantCurves = this.communicationTypeMetaData.sharedSerialAPIMetadata.allowInstant;
                    bottangoApiConfig.offsetCurvesFromLastSync = this.communicationTypeMetaData.sharedSerialAPIMetadata.offsetBySyncTime;
                }
                commandConfig = bottangoApiConfig;
                break;
            case SerialCommunicationType.Dynamixel:
                commandConfig = new CommandConfiguration_Dynamixel();
                (commandConfig as CommandConfiguration_Dynamixel).InstantOnlyTargetHz = (communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).JITHz;
                break;
        }

        return commandConfig;
    }

    public bool CanRegisterEffector(IHardwareEffector effector)
    {
        // The two sides must agree. A Dynamixel effector fits only a Dynamixel controller, and any
        // other effector fits only a non-Dynamixel controller, so a Dynamixel effector on a Serial
        // controller gives false.
        bool commsMatch = (effector is Dynamixel) == (this.communicationType == SerialCommunicationType.Dynamixel);
        return commsMatch;
    }
    public bool IsRelayPeer() => communicationType == SerialCommunicationType.Relay;

    /// <summary>
    /// Once the port is open and modules have been reported this session, it returns true only for
    /// a Serial controller whose live relay type is Bridge. Otherwise it falls back to the saved
    /// wasRelayBridge flag. The fallback is needed because relayType is not saved and resets to
    /// Unsupported on reload.
    /// </summary>
    public bool IsRelayBridge()
    {
        // lets take whatever is in the controller if it's good, driver id is critical
        SerialController controller = SerialCommsManager.Instance.GetControllerForMetadata(this);
        if(controller.IsPortOpen && ModulesSetAtLeastOnceThisSession)
        {
            return communicationType == SerialCommunicationType.Serial && communicationTypeMetaData.sharedSerialAPIMetadata.relayType == SharedCalveVanAPIMetaData.RelayType.Bridge;
        }
        else
        {
            return communicationTypeMetaData.sharedSerialAPIMetadata != null && communicationTypeMetaData.sharedSerialAPIMetadata.wasRelayBridge;
        }
    }

    /// <summary>
    /// Copies the driver's report into the shared settings. The MAC address is replaced only when
    /// the relay type is Bridge or Peer and the report includes one, so a previously saved MAC
    /// otherwise survives. wasRelayBridge is only ever set to true here, never back to false.
    /// </summary>
    public void HandleModulesSet(SerialControllerModules modules)
    {
        SharedCalveVanAPIMetaData sharedSerialAPIMetaData = communicationTypeMetaData.sharedSerialAPIMetadata;

        sharedSerialAPIMetaData.listenState = modules.listenState;
        sharedSerialAPIMetaData.pcaSupported = modules.supportsPCA9685;

        switch (modules.relayType)
        {
            case SharedCalveVanAPIMetaData.RelayType.Bridge:
                if (modules.thisDriverMac != null)
                {
                    sharedSerialAPIMetaData.lastRecievedMACAddress = modules.thisDriverMac;
                }
                sharedSerialAPIMetaData.wasRelayBridge = true;
                break;
            case SharedCalveVanAPIMetaData.RelayType.Peer:
                if (modules.thisDriverMac != null)
                {
                    sharedSerialAPIMetaData.lastRecievedMACAddress = modules.thisDriverMac;
                }
                break;
        }

        sharedSerialAPIMetaData.relayType = modules.relayType;
        // Some metadata objects may have no port settings, in which case the reported unique ID is
        // not stored.
        if(communicationTypeMetaData.portConnectionMetaData != null)
        {
            communicationTypeMetaData.portConnectionMetaData.SearchUID = modules.uID;
        }
        sharedSerialAPIMetaData.audioKeyframeType = modules.audioType;

        sharedSerialAPIMetaData.stopButtonBehavior = modules.stopButtonBehavior;
        // The dynamic flag is only taken when the stop button is supported. Otherwise the previous
        // value stays.
        if (modules.stopButtonBehavior != SharedCalveVanAPIMetaData.StopButtonBehavior.Unsupported)
        {
            sharedSerialAPIMetaData.stopButtonIsDynamic = modules.stopIsDynamic;
        }

        sharedSerialAPIMetaData.allowSyncCurves = modules.syncCurvesSupported;
        sharedSerialAPIMetaData.curvesBufferSize = modules.curveBufferCount;
        sharedSerialAPIMetaData.maxMessageLength = modules.maxMessageLength;

        sharedSerialAPIMetaData.signalRange = modules.motorSignalMax;

        sharedSerialAPIMetaData.namedBoard = modules.namedBoard;
        sharedSerialAPIMetaData.namedBoardVersion = modules.namedBoardHWVersion;

        // This is set last, after all fields are updated, and IsRelayBridge checks it to decide
        // whether to trust relayType.
        ModulesSetAtLeastOnceThisSession = true;
    }

    /// <summary>
    /// Returns null when this controller is not a relay peer, when its metadata is not relay-peer
    /// metadata, or when no bridge metadata is attached. Otherwise it resolves the bridge's live
    /// controller.
    /// </summary>
    public SerialController GetBridgeController()
    {
        if(!IsRelayPeer())
        {
            return null;
        }
        
        if(!(this.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData))
        {
            return null;
        }

        SerialControllerMetaData bridgeMetadata = (this.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata;
        if(bridgeMetadata == null)
        {
            return null;
        }

        return SerialCommsManager.Instance.GetControllerForMetadata(bridgeMetadata);
    }

    /// <summary>
    /// Returns an empty list when this controller is not a bridge. Otherwise it scans every
    /// controller and keeps the relay peers whose bridge controller is this one. The variable named
    /// peerController holds that peer's bridge.
    /// </summary>
    public List<SerialController> GetPeerControllers()
    {
        List<SerialController> peerControllers = new List<SerialController>();
        if(!IsRelayBridge()) 
        {
            return peerControllers;
        }

        SerialController bridgeController = SerialCommsManager.Instance.GetControllerForMetadata(this);
        foreach(SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            SerialControllerMetaData testMetadata = SerialCommsManager.Instance.GetMetaDataForController(controller);
            if(testMetadata.IsRelayPeer())
            {
                SerialController peerController = testMetadata.GetBridgeController();
                if(peerController == bridgeController)
                {
                    peerControllers.Add(controller);
                }
            }
        }
        return peerControllers;
    }

    public void DisableAutoreconnect()
    {
        AutoconnectDisabled = true;
    }

    public void EnableAutoreconnect()
    {
        AutoconnectDisabled = false;
    }

}
