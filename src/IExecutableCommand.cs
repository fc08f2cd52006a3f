/*
 * Sendable command with a name, dump text and originating intent. It also carries relay state: it
 * can be flagged as a relay peer between a peer and a bridge controller, given a prefixed ID and a
 * pass-through intent, and told when the pass-through completes.
 */
using CalveVan;
using UnityEngine;

public interface IExecutableCommand
{

    string Name { get; }
    string Dump { get; }
    ICommandIntent OriginatingIntent { get; }
    CommandIntent_PassCommandToPeer PassThroughIntent { get; }

    void FlagAsRelayPeer(SerialController peerController, SerialController bridge);
    void SetIDAndFinalizePeerCmd(string prefix, int id, CommandIntent_PassCommandToPeer passThroughIntent);
    void HandlePassThroughComplete();

    bool IsRelayPeer { get; }
    SerialController PassThroughPeer { get; }
    SerialController PassThroughBridge { get; }
}
