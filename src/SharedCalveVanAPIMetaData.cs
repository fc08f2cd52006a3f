/*
 * Holds the settings and driver-reported facts shared by every communication type that uses this
 * API. SetCommunicationType hands the same instance to the new metadata object, so these values
 * survive a type change. Saved fields cover curve tuning, buffer and message limits, and
 * last-known hardware facts such as MAC, signal range, board name and former bridge role.
 * JsonIgnore fields hold per-session state such as the current relay role, the listen state, the
 * active relay peer id and the pending switch flags.
 */
using Newtonsoft.Json;

public class SharedCalveVanAPIMetaData
{
	public const string NAMED_BOARD_PREFIX_SOLAR = "SOLAR";
	public const string NAMED_BOARD_PREFIX_IMPULSE = "IMPULSE";
	public const string NAMED_BOARD_PREFIX_NOVA = "NOVA";

	public enum ListenState
	{
		LiveControlOnly = 0,//If it's listen only, should only have one option to share, don't allow 2 configs of listen only
		ExportedAnimationsOnly = 1,
		Toggleable_LiveControl = 2,
		Toggleable_Exported = 3,
	}

	public enum RelayType
	{
		Unsupported,
		Disabled,
		Bridge,
		Peer
	}

	public enum AudioKeyframeType
	{
		TriggerEvent,
		is2Audio,
	}

	public enum StopButtonBehavior
	{
		Unsupported,
		Pause,
		Disconnect
	}

	[JsonProperty]
	public DriverSignalPrecision driverSignalPrecision;

	/// <summary>
	/// GenerateCommandConfiguration passes this value as the curve movement multiplier.
	/// </summary>
	[JsonProperty]
	public int compressedIntMax = 8192;

	[JsonProperty]
	public DriverCurveStrategy curveStrategy;

	[JsonProperty]
	public int targetInstantHz = 30;

	[JsonProperty]
	public bool includeJITTimeStamps;

	/// <summary>
	/// This field is not saved, so after loading it holds Unsupported, the first enum value, until
	/// a driver reports modules.
	/// </summary>
	[JsonIgnore]
	public RelayType relayType;

	[JsonProperty]
	public int MaxCurveLeadTimeMS = 1000;

	[JsonProperty]
	public bool offsetBySyncTime = true;

	[JsonProperty]
	public bool allowInstant = true;

	[JsonProperty]
	public int maxMessageLength = 100;

	[JsonProperty]
	public int curvesBufferSize = 3;

	[JsonProperty]
	public byte[] lastRecievedMACAddress;

	[JsonIgnore]
	public bool pcaSupported;

	[JsonIgnore]
	public ListenState listenState;

	[JsonProperty]
	public AudioKeyframeType audioKeyframeType;

	[JsonProperty]
	public MaxMotorSignalRange signalRange;

	[JsonIgnore]
	public bool stopButtonIsDynamic;  //this one is weird, win software can be dynamic, everything else isn't (yet, might not ever be).  The override is handled outside of the "Apply" in Controller

	[JsonProperty]
	public StopButtonBehavior stopButtonBehavior;

	[JsonProperty]
	public bool allowSyncCurves;

	/// <summary>
	/// HandleModulesSet sets this when a driver reports itself as a bridge. IsRelayBridge uses it
	/// before any report arrives in this session.
	/// </summary>
	[JsonProperty]
	public bool wasRelayBridge;

	[JsonProperty]
	public string namedBoard = string.Empty;

	[JsonProperty]
	public string namedBoardVersion = string.Empty;

	/// <summary>
	/// Null means there is no active peer. GenerateConfiguration exposes it to the controller
	/// through delegates that read it and clear it.
	/// </summary>
	[JsonIgnore]
	public int? activeRelayPeerId;

	[JsonIgnore]
	public bool switchMetadataToUSBSerialOnReboot;

	[JsonIgnore]
	public bool switchControllerToUSBSerialOnReboot;

	[JsonIgnore]
	public bool switchControllerToUSBSerialOnConfigSwitchComplete;

	[JsonIgnore]
	public bool peerWaitingOnBridgeToTransition;

	public SharedCalveVanAPIMetaData() { }

	public void SetActiveRelayPeerId(int id) 
	{
		activeRelayPeerId = id; 
	}

	public void ClearActiveRelayPeerId() 
	{
		activeRelayPeerId = null;
	}

	/// <summary>
	/// Uses the same rules as UIDMatch: any null gives false, different lengths give false, and
	/// otherwise every byte must be equal.
	/// </summary>
	public static bool MacMatches(byte[] macA, byte[] macB)
	{
		if(macA == null || macB == null) 
		{ 
			return false; 
		}

		if(macA.Length != macB.Length) { return false; }
		for(int i = 0; i < macA.Length; i++)
		{
			if(macA[i] != macB[i]) {  return false; }
		}
		return true;
	}
}
