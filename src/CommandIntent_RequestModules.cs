/*
 * Asks the driver for its modules and gathers their settings into one SerialControllerModules,
 * which is applied only when the list ends. After the "hMOD" request and a ready reply, the driver
 * sends one "MOD,<type>,..." line at a time, and the host answers each handled line with "OK" to
 * get the next. The "MOD,EoM" line applies the gathered settings. A last OK follows, and the
 * driver's ready then ends the exchange. GetNextExecutableCommand and HandleResponse take turns
 * through currentState and rxComplete. Networked socket and Dynamixel connections skip the
 * exchange entirely.
 */
using CalveVan;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;
using UnityEngine;

public class CommandIntent_RequestModules : AbstractBaseCommandIntent
{
    /// <summary>
    /// Normal order: nonstarted, waitingForInitialOK, then waitingForNextModule, readyToSendOK and
    /// waitingForOKConfirm repeated once per module, then reachedEndOfModules, waitingOnFinalOK,
    /// complete.
    /// </summary>
    private enum State
    {
        nonstarted, waitingForInitialOK, waitingForOKConfirm, waitingForNextModule, readyToSendOK, reachedEndOfModules, waitingOnFinalOK, complete
    }

    const string MODULES_OUTGOING_REQUEST_PREFIX = "hMOD";
    const string MODULES_INCOMING_RESPONSE_PREFIX = "MOD";

    const string MODULES_OUTGOING_CONTINUE = "OK";

    const string END_OF_MODULES = "EoM";

    const string IDENTIFIER_PREFIX = "UID";

    const string COMMAND_SOURCE_PREFIX = "CMD_SRC";
    /// <summary>
    /// Values of the third field of a CMD_SRC line.
    /// </summary>
    public const int COMMAND_SOURCE_LIVE_ONLY = 0;
    public const int COMMAND_SOURCE_EXPORT_ONLY = 1;
    public const int COMMAND_SOURCE_TOGGLE_LIVE = 2;
    public const int COMMAND_SOURCE_TOGGLE_EXPORT = 3;
    
    const string NAMED_BOARD_PREFIX = "BOARD";

    const string COMMAND_CONFIG_PREFIX = "CMD_CFG";

    const string PCA_PREFIX = "9685";

    const string AUDIO_I2S_PREFIX = "I2S";

    const string STOP_BUTTON_PREFIX = "STP_BTN";

    const string RELAY_PREFIX = "RLY";
    /// <summary>
    /// Values of the third field of an RLY line.
    /// </summary>
    public const int RELAY_USB = 0;
    public const int RELAY_BRIDGE = 1;
    public const int RELAY_PEER = 2;

    public const string NAME = "Request Modules";

    public override string UniqueCommandID { get { return MODULES_OUTGOING_REQUEST_PREFIX; } }

    public override bool AllowTransmissionDuringRestrictedOutgoingBlock => true;
    /// <summary>
    /// Allowed while the driver version is marked invalid only when the controller reports version
    /// 0.7.1 or later within major version 0.
    /// </summary>
    public override bool AllowTransmissionDuringInvalidDriverVersionBlock => AllowedDuringInvalidVersion();

    private CalveVan.ISerialControllerCallbacks callbacks;
    private CalveVan.SerialController controller;

    private CommandIntent_RequestModules.State currentState;

    /// <summary>
    /// Filled in piece by piece as module lines arrive; only handed to the controller at the
    /// end-of-modules line.
    /// </summary>
    private SerialControllerModules modulesConfig = new SerialControllerModules();

    /// <summary>
    /// Each command that is built waits here. One entry is removed, in FIFO order, when a module
    /// line is handled or the final ready arrives. As a result, a request or OK stays queued until
    /// the module line after it is handled, and the last OK stays until the final ready.
    /// </summary>
    private Queue<IExecutableCommand> txCommandsWaitingForRx = new Queue<IExecutableCommand>();

    /// <summary>
    /// Multiline lets ^ match at any line start; only the leading digits are captured, so
    /// "0.7.1-beta" yields 0, 7 and 1.
    /// </summary>
    private static readonly Regex VersionPattern = new Regex(@"^(\d+)\.(\d+)\.(\d+)", RegexOptions.Multiline);

    public CommandIntent_RequestModules(CalveVan.SerialController controller, CalveVan.ISerialControllerCallbacks callbacks)
    {
        this.controller = controller;
        this.callbacks = callbacks;
    }

    /// <summary>
    /// On serial and relay links, builds a command only in the three sending states and returns
    /// null in the others. Every built command is queued for reply tracking.
    /// </summary>
    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        IExecutableCommand command = null;

        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.Relay:

                switch (currentState)
                {
                    case State.nonstarted:
                        command = new ExecutableCommand_CalveVanAPI(NAME, this, MODULES_OUTGOING_REQUEST_PREFIX);
                        currentState = State.waitingForInitialOK;
                        // The ready that answers this request is taken in HandleResponse under
                        // waitingForInitialOK.
                        rxComplete = false;
                        break;
                    case State.readyToSendOK:
                        command = new ExecutableCommand_CalveVanAPI(NAME, this, MODULES_OUTGOING_CONTINUE);
                        currentState = State.waitingForOKConfirm;
                        rxComplete = false;
                        break;
                    case State.reachedEndOfModules:
                        command = new ExecutableCommand_CalveVanAPI(NAME, this, MODULES_OUTGOING_CONTINUE);
                        currentState = State.waitingOnFinalOK;
                        rxComplete = false;
                        //NOTE: this rx stays incomplete because we are waiting for the final OK not from a command but because we finished configuration
                        txComplete = true;
                        break;
                }
                break;

            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Dynamixel:

                // These links have no module exchange, so the intent finishes at once without
                // sending.
                rxComplete = true;
                txComplete = true;
                break;
        }

        if (command != null)
        {
            txCommandsWaitingForRx.Enqueue(command);
        }

        return command;
    }

    public override bool ExecutableCommandIsRXComplete(IExecutableCommand command)
    {
        // A command counts as answered once HandleResponse has dequeued it.
        return !txCommandsWaitingForRx.Contains(command);
    }

    public override bool HandleResponse(object response, ISerialControllerCallbacks callbacks)
    {
        if (rxComplete) { return false; }

        // Computed once and used by every state: a ready advances the waiting states and is never
        // read as a module line.
        bool ready = CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response);

        switch (currentState)
        {
            case State.waitingForInitialOK:
                if (ready)
                {
                    currentState = State.waitingForNextModule;
                    rxComplete = false;
                }
                // The return value tells the caller whether this intent consumed the response.
                return ready;
            case State.waitingOnFinalOK:
                if (ready)
                {
                    currentState = State.complete;
                    rxComplete = true;

                    if (txCommandsWaitingForRx.Count > 0)
                    {
                        txCommandsWaitingForRx.Dequeue();
                    }
                }
                return ready;
            case State.waitingForOKConfirm:
                if (ready)
                {
                    currentState = State.waitingForNextModule;
                    rxComplete = false;
                }
                return ready;
            case State.waitingForNextModule:
                {
                    if (!(response is string))
                    {
                        return false;
                    }

                    if (ready) { return false; }

                    string fullModule = response as string;

                    if (fullModule == null || fullModule == string.Empty)
                    {
                        return false;
                    }

                    string[] splitResult = fullModule.Replace("\n", "").Replace("\r", "").Split(new char[] { ',' });

                    // A line needs at least the MOD prefix and a type field to be dispatched.
                    if (splitResult.Length <= 1) { return false; }

                    if (splitResult[0] != MODULES_INCOMING_RESPONSE_PREFIX)
                    {
                        return false;
                    }
                    bool handled = false;
                    switch (splitResult[1])
                    {
                        case END_OF_MODULES:
                            Utils.Log("reached end of modules", LogLevel.Info);
                            currentState = State.reachedEndOfModules;

                            // Settings are applied before the final OK is sent, as soon as the end
                            // marker is parsed.
                            modulesConfig.Apply(controller, callbacks);

                            handled = true;
                            break;
                        case IDENTIFIER_PREFIX:
                            Utils.Log("Got Module, identifier", LogLevel.Info);
                            HandleIdentifier(splitResult);
                            handled = true;
                            break;
                        case COMMAND_SOURCE_PREFIX:
                            Utils.Log("Got Module, command source", LogLevel.Info);
                            HandleCommandSourceModule(splitResult);
                            handled = true;
                            break;
                        case COMMAND_CONFIG_PREFIX:
                            Utils.Log("Got Module, command configuration", LogLevel.Info);
                            HandleCommandConfigurationModule(splitResult);
                            handled = true;
                            break;
                        case NAMED_BOARD_PREFIX:
                            Utils.Log("Got Module, named board", LogLevel.Info);
                            HandleNamedBoardModule(splitResult);
                            handled = true;
                            break;
                        case PCA_PREFIX:
                            Utils.Log("Got Module, pca", LogLevel.Info);
                            HandlePCAModule(splitResult);
                            handled = true;
                            break;
                        case AUDIO_I2S_PREFIX:
                            Utils.Log("Got Module, i2s audio", LogLevel.Info);
                            HandleI2SAudioModule(splitResult);
                            handled = true;
                            break;
                        case RELAY_PREFIX:
                            Utils.Log("Got Module, Relay", LogLevel.Info);
                            HandleRelayModule(splitResult);
                            handled = true;
                            break;
                        case STOP_BUTTON_PREFIX:
                            Utils.Log("Got Module, Stop Button", LogLevel.Info);
                            HandleStopButton(splitResult);
                            handled = true;
                            break;
                        default:
                            Utils.Log("No matching module type for " + splitResult[1], LogLevel.Warning);
                            break;
                    }
                    // Handled means the type was recognized, even when the handler then rejected
                    // its parameters, so the exchange still moves on to the next module.
                    if (handled)
                    {
                        // The end marker keeps reachedEndOfModules so that the next transmit sends
                        // the final OK rather than another continue.
                        if (currentState != State.reachedEndOfModules)
                        {
                            currentState = State.readyToSendOK;
                        }

                        // Closing receiving lets the next OK be sent; GetNextExecutableCommand
                        // reopens it.
                        rxComplete = true;

                        if(txCommandsWaitingForRx.Count > 0)
                        {
                            txCommandsWaitingForRx.Dequeue();
                        }

                        return true;
                    }
                    else
                    {
                        Utils.Log("did not handle response", LogLevel.Info);
                        return false;
                    }
                }
                
            default:
                Utils.Log("did not handle response", LogLevel.Info);
                return false;
        }
    }

    /// <summary>
    /// Stores the third field as raw bytes from hex text of any even length, for example "2a64"
    /// gives two bytes.
    /// </summary>
    private void HandleIdentifier(string[] splitResult)
    {
        // Like most module handlers, this one ignores the line until the controller reports a
        // handshake; the line still counts as handled.
        if (!controller.IsHandshake)
        {
            return;
        }

        if (splitResult.Length < 3)
        {
            Utils.Log("Incoming modules params length too few", LogLevel.Warning);
            return;
        }

        Utils.Log("Got Unique ID: " + splitResult[2], LogLevel.Info);
        if (!TryParseHexBytes(splitResult[2], IDENTIFIER_PREFIX, out byte[] bytes))
        {
            return;
        }
        modulesConfig.uID = bytes;
    }

    private void HandleCommandSourceModule(string[] splitResult)
    {
        if (!controller.IsHandshake)
        {
            return;
        }

        if (splitResult.Length <= 2)
        {
            Utils.Log("Incoming modules params length too few", LogLevel.Warning);
            return;
        }

        int retval;
        if (!int.TryParse(splitResult[2], out retval))
        {
            Utils.Log("Incoming modules unable to parse param value", LogLevel.Warning);
            return;
        }

        // Any unknown code falls back to live control only, the same as code 0.
        switch (retval)
        {
            case COMMAND_SOURCE_LIVE_ONLY:
                modulesConfig.listenState = SharedCalveVanAPIMetaData.ListenState.LiveControlOnly;
                Utils.Log("Commands Config: Live Only", LogLevel.Info);
                break;
            case COMMAND_SOURCE_EXPORT_ONLY:
                modulesConfig.listenState = SharedCalveVanAPIMetaData.ListenState.ExportedAnimationsOnly;
                Utils.Log("Commands Config: Export Only", LogLevel.Info);
                break;
            case COMMAND_SOURCE_TOGGLE_LIVE:
                modulesConfig.listenState = SharedCalveVanAPIMetaData.ListenState.Toggleable_LiveControl;
                Utils.Log("Commands Config: Toggleable, Live", LogLevel.Info);
                break;
            case COMMAND_SOURCE_TOGGLE_EXPORT:
                modulesConfig.listenState = SharedCalveVanAPIMetaData.ListenState.Toggleable_Exported;
                Utils.Log("Commands Config: Toggleable, Export", LogLevel.Info);
                break;
            default:
                modulesConfig.listenState = SharedCalveVanAPIMetaData.ListenState.LiveControlOnly;
                Utils.Log("Default Commands Config: Live Only", LogLevel.Info);
                break;
        }
        return;
    }

    private void HandleCommandConfigurationModule(string[] splitResult)
    {
        if (!controller.IsHandshake)
        {
            return;
        }

        // Needs four values after the type: maximum message length, curve buffer count, sync-curve
        // support and motor signal width.
        if (splitResult.Length < 6)
        {
            Utils.Log("Modules Config: invalid command config params count", LogLevel.Warning);
            return;
        }
        int retval;

        // Values are stored as they parse, so in "MOD,CMD_CFG,64,4,x,16" the first two are kept
        // and the rest are skipped.
        for (int i = 2; i < 6; i++)
        {
            if (!int.TryParse(splitResult[i], out retval))
            {
                Utils.Log("Incoming modules unable to parse param value " + i, LogLevel.Warning);
                return;
            }

            switch (i)
            {
                case 2:
                    modulesConfig.maxMessageLength = retval;
                    break;
                case 3:
                    modulesConfig.curveBufferCount = retval;
                    break;
                case 4:
                    // Any positive number enables sync curves; zero or negative disables them.
                    modulesConfig.syncCurvesSupported = retval > 0;
                    break;
                case 5:
                    // Only 16 and 32 are recognized widths; anything else logs a warning and uses
                    // the 16 default.
                    if (retval == 16)
                    {
                        modulesConfig.motorSignalMax = MaxMotorSignalRange.Default_16;
                    }
                    else if (retval == 32)
                    {
                        modulesConfig.motorSignalMax = MaxMotorSignalRange.Int_32;
                    }
                    else
                    {
                        Utils.Log("Incoming modules invalid motor signal data size", LogLevel.Warning);
                        modulesConfig.motorSignalMax = MaxMotorSignalRange.Default_16;
                    }
                    break;
            }
        }
    }

    private void HandlePCAModule(string[] splitResult)
    {
        if (!controller.IsHandshake)
        {
            return;
        }

        modulesConfig.supportsPCA9685 = true;
        Utils.Log("Modules Config: PCA9685 Supported", LogLevel.Info);
        return;
    }

    /// <summary>
    /// Unlike the other handlers, this one does not wait for the handshake. The third field must be
    /// one of three accepted board names, and the fourth field holds the hardware version.
    /// </summary>
    private void HandleNamedBoardModule(string[] splitResult)
    {
        if (splitResult.Length < 4)
        {
            Utils.Log("Modules Config: invalid named board params count", LogLevel.Warning);
            return;
        }

        string rawHusrString = splitResult[2].Replace("\n", "").Replace("\r", "");
        if (rawHusrString == "SOLAR" || rawHusrString == "IMPULSE" || rawHusrString == "NOVA")
        {
            modulesConfig.namedBoard = rawHusrString;
        }

        // The version is recorded only when a board name is set, which may be a name accepted from
        // an earlier line.
        if (modulesConfig.namedBoard != string.Empty)
        {
            string rawVersionString = splitResult[3].Replace("\n", "").Replace("\r", "");

            modulesConfig.namedBoardHWVersion = rawVersionString;
        }
    }

    private void HandleI2SAudioModule(string[] splitResult)
    {
        if (!controller.IsHandshake)
        {
            return;
        }

        modulesConfig.audioType = SharedCalveVanAPIMetaData.AudioKeyframeType.is2Audio;
        Utils.Log("Modules Config: i2s audio Supported", LogLevel.Info);
        return;
    }

    private void HandleStopButton(string[] splitResult)
    {
        if (!controller.IsHandshake)
        {
            return;
        }

        if (splitResult.Length < 4)
        {
            Utils.Log("Modules Config: invalid stop button params count", LogLevel.Warning);
            return;
        }
        int occupyState;

        // For example, "MOD,STP_BTN,0,1" selects Pause with dynamic stop enabled.
        if (!int.TryParse(splitResult[2], out occupyState))
        {
            Utils.Log("Incoming modules unable to parse param value", LogLevel.Warning);
            return;
        }
        // Zero selects pause only; any other number also turns the master off (disconnect).
        modulesConfig.stopButtonBehavior = (occupyState == 0) ? SharedCalveVanAPIMetaData.StopButtonBehavior.Pause : SharedCalveVanAPIMetaData.StopButtonBehavior.Disconnect;

        int dynamicRes;

        if (!int.TryParse(splitResult[3], out dynamicRes))
        {
            Utils.Log("Incoming modules unable to parse param value", LogLevel.Warning);
            return;
        }
        // A bad fourth field returns before this line, leaving the behavior set above in place.
        modulesConfig.stopIsDynamic = dynamicRes > 0;

    }

    /// <summary>
    /// Line form is "RLY,&lt;mode&gt;" plus MACs: bridge mode needs this driver's MAC and peer mode
    /// also needs the bridge's MAC, each as 12 hex characters. The relay type is stored before the
    /// MACs are checked, so it stays set even when they are rejected.
    /// </summary>
    private void HandleRelayModule(string[] splitResult)
    {
        if (!controller.IsHandshake)
        {
            return;
        }

        if (splitResult.Length < 3)
        {
            Utils.Log("Modules Config: invalid relay params count", LogLevel.Warning);
            return;
        }
        int relayAbilities;

        if (!int.TryParse(splitResult[2], out relayAbilities))
        {
            Utils.Log("Incoming modules unable to parse param value", LogLevel.Warning);
            return;
        }
        string rawMacString;

        switch (relayAbilities)
        {
            case RELAY_USB:
                modulesConfig.relayType = SharedCalveVanAPIMetaData.RelayType.Disabled;
                Utils.Log("Relay Type Received: Disabled", LogLevel.Info);
                return;
            case RELAY_BRIDGE:
                modulesConfig.relayType = SharedCalveVanAPIMetaData.RelayType.Bridge;
                Utils.Log("Relay Type Received: Bridge", LogLevel.Info);

                if (splitResult.Length <= 3)
                {
                    Utils.Log("invalid params length in modules", LogLevel.Info);
                    return;
                }
                rawMacString = splitResult[3];
                if (TryParseHexBytes(rawMacString, "relay bridge MAC", 6, out byte[] bridgeThisDriverMac))
                {
                    modulesConfig.thisDriverMac = bridgeThisDriverMac;
                    return;
                }
                break;
            case RELAY_PEER:
                modulesConfig.relayType = SharedCalveVanAPIMetaData.RelayType.Peer;
                Utils.Log("Relay Type Received: peer", LogLevel.Info);

                if (splitResult.Length <= 4)
                {
                    Utils.Log("invalid params length in modules", LogLevel.Info);
                    return;
                }
                rawMacString = splitResult[3];
                if (!TryParseHexBytes(rawMacString, "relay peer MAC", 6, out byte[] thisDriverMac))
                {
                    return;
                }
                rawMacString = splitResult[4];
                if (!TryParseHexBytes(rawMacString, "relay bridge MAC", 6, out byte[] bridgeMac))
                {
                    return;
                }
                // Both MACs are stored together, and only after both of them parse.
                modulesConfig.bridgeMac = bridgeMac;
                modulesConfig.thisDriverMac = thisDriverMac;

                return;
            default:
                modulesConfig.relayType = SharedCalveVanAPIMetaData.RelayType.Unsupported;
                Utils.Log("Default Relay Type: Unsupported", LogLevel.Info);
                break;
        }
    }

    private bool AllowedDuringInvalidVersion()
    {
        return IsAtLeast071(controller.VersionID);
    }

    /// <summary>
    /// Examples: "0.7.1" and "0.8.0" give true, "0.7.0" gives false, and "1.0.0" gives false
    /// because the major number must be 0.
    /// </summary>
    private bool IsAtLeast071(string version)
    {
        if (string.IsNullOrEmpty(version))
        {
            return false;
        }

        Match match = VersionPattern.Match(version);
        if (!match.Success)
        {
            return false;
        }

        if (!int.TryParse(match.Groups[1].Value, out int major) ||
            !int.TryParse(match.Groups[2].Value, out int minor) ||
            !int.TryParse(match.Groups[3].Value, out int patch))
        {
            return false;
        }

        if (major != 0)
        {
            return false;
        }

        if (minor > 7)
        {
            return true;
        }

        if (minor < 7)
        {
            return false;
        }

        return patch >= 1;
    }

    // Convert a string of hexadecimal characters into an array of bytes.
    // Every two hex characters convert into 1 byte - example: "2a64" will be converted into {0x2a, 0x64}
    private bool TryParseHexBytes(string rawHexString, string fieldName, out byte[] bytes)
    {
        return TryParseHexBytes(rawHexString, fieldName, null, out bytes);
    }

    /// <summary>
    /// Checks run in order: empty text, the expected length when given (6 bytes needs 12
    /// characters), an even length, then each pair. On any failure the out value stays null.
    /// </summary>
    private bool TryParseHexBytes(string rawHexString, string fieldName, int? expectedByteCount, out byte[] bytes)
    {
        bytes = null;
        string hexString = rawHexString.Replace("\n", "").Replace("\r", "").Trim();

        // Check if string is empty or invalid length for a hexadecimal string (2 hex characters are 1 byte)
        if (hexString.Length == 0)
        {
            Utils.Log(fieldName + " hex string is empty.", LogLevel.Warning);
            return false;
        }

        if (expectedByteCount.HasValue && hexString.Length != expectedByteCount.Value * 2)
        {
            Utils.Log(fieldName + " hex string must be exactly " + (expectedByteCount.Value * 2) + " characters long.", LogLevel.Warning);
            return false;
        }

        if (hexString.Length % 2 != 0)
        {
            Utils.Log(fieldName + " hex string has an invalid character count.", LogLevel.Warning);
            return false;
        }
        int byteCount = hexString.Length / 2;
        byte[] parsedBytes = new byte[byteCount];


        for (int i = 0; i < byteCount; i++)
        {
            // HexNumber accepts bare hex digits in either case, so a "0x" prefix fails the parse.
            if (!byte.TryParse(hexString.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsedBytes[i]))
            {
                Utils.Log(fieldName + " contains invalid hex data.", LogLevel.Warning);
                return false;
            }
        }

        bytes = parsedBytes;
        return true;
    }
}
