using CalveVan;
using UnityEngine;

/// <summary>
/// Holds the capability report received from a driver: listen mode, relay role and MAC addresses,
/// unique ID, stop-button behaviour, limits on message length and curve buffers, and the board name
/// and version. Apply adjusts the relay role for certain boards, restricts listen-only controllers,
/// and then passes the report to the modules callback. SerialControllerMetaData.HandleModulesSet
/// copies these values into the shared API settings.
/// </summary>
public class SerialControllerModules
{
    public SharedCalveVanAPIMetaData.ListenState listenState;
    public bool supportsPCA9685;
    public SharedCalveVanAPIMetaData.AudioKeyframeType audioType;
    public SharedCalveVanAPIMetaData.RelayType relayType;

    public byte[] bridgeMac; //sent for peers, this is the bridge's mac
    public byte[] thisDriverMac; //sent for bridges, this is it's own mac
    public byte[] uID;
    public SharedCalveVanAPIMetaData.StopButtonBehavior stopButtonBehavior;
    public bool dynamicStopButton;
    public bool stopIsDynamic;
    public bool syncCurvesSupported;
    public MaxMotorSignalRange motorSignalMax;
    public string namedBoard = string.Empty;
    public string namedBoardHWVersion = string.Empty;
    /// <summary>
    /// These defaults equal the maxMessageLength and curvesBufferSize defaults in
    /// SharedCalveVanAPIMetaData.
    /// </summary>
    public int maxMessageLength = 100;
    public int curveBufferCount = 3;

    public void Apply(SerialController controller, ISerialControllerCallbacks callbacks)
    {
        // The comparison is exact on both strings, so only these board and version pairs are
        // forced to Unsupported relay. The change happens before the report reaches the callbacks.
        if (namedBoard == "SOLAR" && namedBoardHWVersion == "1.3")
        {
            relayType = SharedCalveVanAPIMetaData.RelayType.Unsupported;
        }

        if (namedBoard == "IMPULSE" && namedBoardHWVersion == "1.2")
        {
            relayType = SharedCalveVanAPIMetaData.RelayType.Unsupported;
        }

        // Both exported-animation listen modes notify the listen-only callback and restrict new
        // outgoing commands on the controller. This runs before the general modules callback.
        if (listenState == SharedCalveVanAPIMetaData.ListenState.ExportedAnimationsOnly ||
            listenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_Exported)
        {
            callbacks.OnControllerReportedListenOnly(controller);
            controller.RestrictNewOutgoingCommands();
        }

        callbacks.OnControllerModulesReported(controller, this);
    }
}
