/*
 * Intent contract that hands out executable commands for a communication type, configuration and
 * time. It tracks TX and RX completion, allows sending during restricted or invalid-version
 * blocks, handles responses through callbacks, and links to a peer pass-through intent.
 */
using CalveVan;
using UnityEngine;

public interface ICommandIntent
{
    IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS);
    bool IsTxComplete { get; }
    bool IsRxComplete { get; }

    bool AllowTransmissionDuringRestrictedOutgoingBlock { get; }
    bool AllowTransmissionDuringInvalidDriverVersionBlock { get; }
    bool HandleResponse(object response, ISerialControllerCallbacks callbacks);
    string UniqueCommandID { get; }
    bool ExecutableCommandIsRXComplete(IExecutableCommand command);

    void AssociateBridgePassThroughToPeerIntent(CommandIntent_PassCommandToPeer peerPassThroughIntent);
}
