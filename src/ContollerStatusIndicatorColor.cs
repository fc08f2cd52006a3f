/*
 * Maps each serial controller status to one of four indicator colors: red for failures, yellow for
 * waiting or transitional states, green for connected and purple for not accepting commands.
 * ControllerStatusIndicator uses it for both primary and secondary relay port statuses.
 */
using CalveVan;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;

public static class ContollerStatusIndicatorColor
{
    public static StatusIndicatiorColor GetColorForStatus(SerialControllerStatus status)
	{
		switch(status)
		{
			case SerialControllerStatus.BadExactPort:
			case SerialControllerStatus.EmptyQuery:
			case SerialControllerStatus.CollidedQuery:
			case SerialControllerStatus.MultipleQueryHits:
			case SerialControllerStatus.NoPort:
			case SerialControllerStatus.NoMatchingUID:
			case SerialControllerStatus.CollidedController:
			case SerialControllerStatus.PortStillClosing:
			case SerialControllerStatus.BridgeNotConnected:
			case SerialControllerStatus.BridgeBadVersion:
			case SerialControllerStatus.NoIDForSearch:
			case SerialControllerStatus.PortIsBusy:
			case SerialControllerStatus.CantOpenPort:
			case SerialControllerStatus.MiscError:
			case SerialControllerStatus.BridgeHasPeerError:
			case SerialControllerStatus.PeerWasLost:
				// Failure states such as port, lookup, bridge and peer errors.
				return StatusIndicatiorColor.Red;
			
			case SerialControllerStatus.Resetting:
			case SerialControllerStatus.NoBridge:
			case SerialControllerStatus.NoBridgeInProject:
			case SerialControllerStatus.UnmatchedPeerState:
			case SerialControllerStatus.WaitingForNetworkConnection:
			case SerialControllerStatus.WaitingForHandshake:
			case SerialControllerStatus.SecondaryPortClosed:
			case SerialControllerStatus.HandshakeTimedOut:
			case SerialControllerStatus.HandshakeTimedOut_PeerSecondaryOpen:
			case SerialControllerStatus.BadVersion:
				// Transitional states such as resetting, waiting, timed-out handshakes and a
				// version mismatch.
				return StatusIndicatiorColor.Yellow;

			case SerialControllerStatus.Connected:
			case SerialControllerStatus.SecondaryPortOpened:
				// A successful connection or an open secondary port.
				return StatusIndicatiorColor.Green;

			case SerialControllerStatus.NotAcceptingCommands:
			case SerialControllerStatus.BridgeNotAcceptingCommands:
				// Connected states that are not accepting commands.
				return StatusIndicatiorColor.Purple;
			
			default:
				// Any status not listed above falls back to red.
				return StatusIndicatiorColor.Red;
		}
	}
}
