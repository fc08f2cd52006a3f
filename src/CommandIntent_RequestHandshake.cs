/*
 * Performs the handshake with the connected driver. It sends a request carrying a random code,
 * then checks a reply that must echo that code along with a driver version. The first handshake
 * reply fixes which of two flows runs. If a ready response came before the payload, the updated
 * flow runs: the host sends a final OK and waits for the driver's ready. Otherwise the legacy flow
 * runs and just waits for the driver's ready. HandleResponse and GetNextExecutableCommand hand off
 * to each other through rxComplete, txComplete, flowMode and updatedDataState, and
 * ApplyHandshakeResult reports the outcome to the controller and callbacks.
 */
using CalveVan;
using System;
using System.Collections.Generic;
using UnityEngine;
using CalveVan;
public class CommandIntent_RequestHandshake : AbstractBaseCommandIntent
{
    /// <summary>
    /// Stays Unknown until a handshake payload is parsed, then becomes Updated if a ready response
    /// arrived first, otherwise Legacy.
    /// </summary>
    private enum FlowMode
    {
        Unknown,
        Legacy,
        Updated
    }

    /// <summary>
    /// NotHandled means the reply is not a handshake payload at all, so no result is applied and
    /// the flow stays Unknown.
    /// </summary>
    private enum HandshakeParseResult
    {
        NotHandled,
        BadCode,
        BadApiVersion,
        BadVersion,
        Success
    }

    const string SERIAL_API_HANDSHAKE_REQUEST = "hRQ";

    const string CONTINUE = "OK";
    /// <summary>
    /// Must be the first comma-separated field of a reply for it to count as a handshake payload.
    /// </summary>
    const string HANDSHAKE_RESPONSE = "btngoHSK";

    CalveVan.SerialController controller;

    public const string NAME = "Request Handshake";
    /// <summary>
    /// A returned version with this prefix carries an API number instead of a version string;
    /// "CUSTOM3", for example, passes only when apiVersion is 3.
    /// </summary>
    public const string CUSTOM_KEY = "CUSTOM";
    public override string UniqueCommandID { get { return SERIAL_API_HANDSHAKE_REQUEST; } }

    string versionNumber;
    int apiVersion;
    /// <summary>
    /// Sent with the request; the reply's third field must equal its decimal text exactly, so for
    /// 42 the reply "042" fails.
    /// </summary>
    private int hrqCode;
    private FlowMode flowMode = FlowMode.Unknown;
    /// <summary>
    /// Set by a ready seen while the flow is Unknown; later decides Updated versus Legacy.
    /// </summary>
    private bool gotReadyBeforePayload = false;
    private bool legacyReadyForOk = false;

    /// <summary>
    /// Updated-flow progress: SendFinalOK after a good payload, WaitingOnFinalOK once the OK is
    /// built, Complete on the driver's ready.
    /// </summary>
    private AbstractGetDataCommandIntent.DataRequestState updatedDataState = AbstractGetDataCommandIntent.DataRequestState.Init;

    CalveVan.ISerialControllerCallbacks callbacks;

    public CommandIntent_RequestHandshake(CalveVan.SerialController controller, string versionNumber, int apiVersion, CalveVan.ISerialControllerCallbacks callbacks)
    {
        this.controller = controller;
        this.versionNumber = versionNumber;
        this.callbacks = callbacks;
        this.apiVersion = apiVersion;

        // The upper bound of Next is exclusive, so the code ranges over 0 to 9999.
        this.hrqCode = new System.Random().Next(0, 10000);
    }

    public override bool HandleResponse(object response, ISerialControllerCallbacks callbacks)
    {
        // Once receiving is finished, every further response is declined so that other intents can
        // take it.
        if (rxComplete) { return false; }

        switch (flowMode)
        {
            case FlowMode.Unknown:
                return HandleResponse_UnknownFlow(response);
            case FlowMode.Legacy:
                return HandleResponse_LegacyFlow(response);
            case FlowMode.Updated:
            default:
                return HandleResponse_UpdatedFlow(response);
        }
    }

    private bool HandleResponse_UnknownFlow(object response)
    {
        // Only the first ready is taken here; any later ready goes on to payload parsing like
        // other replies.
        if (IsReadyResponse(response) && !gotReadyBeforePayload)
        {
            gotReadyBeforePayload = true;
            return true;
        }

        string returnedDriverVersion;
        HandshakeParseResult parseResult = TryParseHandshakePayloadResponse(response, out returnedDriverVersion);

        if (parseResult == HandshakeParseResult.NotHandled)
        {
            // Non-handshake replies leave the mode Unknown, so a later reply can still decide the
            // flow.
            return false;
        }

        // For example, ready then "btngoHSK,..." selects Updated, while "btngoHSK,..." with no
        // ready before it selects Legacy.
        flowMode = gotReadyBeforePayload ? FlowMode.Updated : FlowMode.Legacy;

        // Applied before the flow-specific bookkeeping, so the controller sees the result in both
        // flows and on failure too.
        ApplyHandshakeResult(parseResult, returnedDriverVersion, callbacks);

        if (flowMode == FlowMode.Legacy)
        {
            if (parseResult == HandshakeParseResult.Success)
            {
                // Legacy success keeps receiving open so that HandleResponse_LegacyFlow can wait
                // for the driver's ready.
                legacyReadyForOk = true;
                rxComplete = false;
            }
            else
            {
                rxComplete = true;
            }
        }
        else
        {
            if (parseResult == HandshakeParseResult.Success)
            {
                // Closes receiving and reopens transmitting so that the next
                // GetNextExecutableCommand call builds the final OK.
                rxComplete = true;
                txComplete = false;
                updatedDataState = AbstractGetDataCommandIntent.DataRequestState.SendFinalOK;
            }
            else
            {
                // Updated flow fail-fast: on any validation failure, don't continue with OK.
                rxComplete = true;
                txComplete = true;
            }
        }

        return true;
    }

    private bool HandleResponse_LegacyFlow(object response)
    {
        // The basic handler's out value decides whether receiving is complete, which finishes the
        // legacy flow.
        bool ready = CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response, out rxComplete);
        return ready;
    }

    private bool HandleResponse_UpdatedFlow(object response)
    {
        // Only the wait for the final ready is valid here; replies in any other state are logged
        // and declined.
        if (updatedDataState == AbstractGetDataCommandIntent.DataRequestState.WaitingOnFinalOK)
        {
            if (IsReadyResponse(response))
            {
                rxComplete = true;
                txComplete = true;
                updatedDataState = AbstractGetDataCommandIntent.DataRequestState.Complete;
                return true;
            }

            return false;
        }

        Utils.Log("ERR invalid response wait state in handshake", LogLevel.Info);
        return false;
    }

    private bool IsReadyResponse(object response)
    {
        return CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response);
    }

    /// <summary>
    /// Expects "btngoHSK,&lt;version&gt;,&lt;code&gt;". The code is checked before the version, so
    /// a reply where both are wrong reports BadCode.
    /// </summary>
    private HandshakeParseResult TryParseHandshakePayloadResponse(object response, out string returnedDriverVersion)
    {
        returnedDriverVersion = null;

        if (!(response is string))
        {
            return HandshakeParseResult.NotHandled;
        }

        string fullMessage = response as string;

        if (fullMessage == null || fullMessage == string.Empty)
        {
            return HandshakeParseResult.NotHandled;
        }

        string[] splitResult = fullMessage.Split(new char[] { ',' });

        if (splitResult.Length == 0)
        {
            return HandshakeParseResult.NotHandled;
        }

        if (splitResult[0] != HANDSHAKE_RESPONSE)
        {
            return HandshakeParseResult.NotHandled;
        }

        // A matching prefix with fewer than three fields is still treated as not a handshake
        // reply.
        if (splitResult.Length < 3)
        {
            return HandshakeParseResult.NotHandled;
        }

        returnedDriverVersion = splitResult[1];

        // The code is the last field, so a trailing line ending would otherwise break the
        // comparison.
        string rawCode = splitResult[2].Replace("\n", "").Replace("\r", "");

        if (rawCode != hrqCode.ToString())
        {
            return HandshakeParseResult.BadCode;
        }

        if (returnedDriverVersion.StartsWith(CUSTOM_KEY))
        {
            string versionNumberString = returnedDriverVersion.Remove(0, CUSTOM_KEY.Length);
            int versionNumber = 0;

            if (!int.TryParse(versionNumberString, out versionNumber) || versionNumber != this.apiVersion)
            {
                return HandshakeParseResult.BadApiVersion;
            }
        }
        else if (returnedDriverVersion != versionNumber)
        {
            return HandshakeParseResult.BadVersion;
        }

        return HandshakeParseResult.Success;
    }

    /// <summary>
    /// Both version failures notify wrong-version, record failure and restrict new outgoing
    /// commands; BadCode only records failure; NotHandled does nothing.
    /// </summary>
    private void ApplyHandshakeResult(HandshakeParseResult result, string returnedDriverVersion, ISerialControllerCallbacks callbacks)
    {
        switch (result)
        {
            case HandshakeParseResult.BadApiVersion:
                Utils.Log("Handshake Bad API Version", LogLevel.Info);
                callbacks.OnHandshakeWrongVersion(controller, returnedDriverVersion);
                controller.SetHandshakeSuccess(false, returnedDriverVersion);
                controller.RestrictHandshakeBadVersionNewOutgoingCommands();
                break;
            case HandshakeParseResult.BadVersion:
                Utils.Log("Handshake Bad Version", LogLevel.Info);
                callbacks.OnHandshakeWrongVersion(controller, returnedDriverVersion);
                controller.SetHandshakeSuccess(false, returnedDriverVersion);
                controller.RestrictHandshakeBadVersionNewOutgoingCommands();
                break;
            case HandshakeParseResult.BadCode:
                Utils.Log("Handshake Bad Code", LogLevel.Info);
                controller.SetHandshakeSuccess(false, returnedDriverVersion);
                break;
            case HandshakeParseResult.Success:
                Utils.Log("Handshake Successful", LogLevel.Info);
                callbacks.OnHandshakeSuccessful(controller, returnedDriverVersion);
                controller.SetHandshakeSuccess(true, returnedDriverVersion);
                break;
        }
    }

    /// <summary>
    /// Builds at most one command per call: the final OK in the updated flow, otherwise the request
    /// with the code. Dynamixel connections report success directly without sending anything.
    /// </summary>
    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        IExecutableCommand command = null;

        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:

                // Updated flows use final OK, legacy flows instead wait for the motor driver to send the ready response.
                if (flowMode == FlowMode.Updated)
                {
                    if (updatedDataState == AbstractGetDataCommandIntent.DataRequestState.SendFinalOK)
                    {
                        command = new ExecutableCommand_CalveVanAPI(NAME, this, CONTINUE);
                        rxComplete = false;
                        // The next ready is then taken by HandleResponse_UpdatedFlow as the end of
                        // the handshake.
                        updatedDataState = AbstractGetDataCommandIntent.DataRequestState.WaitingOnFinalOK;
                    }
                    else
                    {
                        Utils.Log("ERR: Invalid handshake response tx state", LogLevel.Info);
                    }
                }
                else
                {
                    // Legacy Flow
                    controller.ClearIncomingBuffer();
                    command = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_HANDSHAKE_REQUEST, hrqCode);
                }
                break;

            case SerialCommunicationType.Dynamixel:

                rxComplete = true;
                callbacks.OnHandshakeSuccessful(controller, "DYNAMIXEL SDK 3.7.31");
                break;
        }

        // Also closes the transmitting that the updated-flow success path reopened, once the OK
        // has been built.
        txComplete = true;

        return command;
    }
}
