/*
 * Asks the driver for its MAC address and turns the reply into six bytes for the callbacks. The
 * base class runs the exchange: GetRequestCommand supplies the outgoing "rMAC" request and
 * TryHandleDataResponse parses each incoming reply. The request may still be sent while outgoing
 * commands are restricted.
 */
using System;
using UnityEngine;
using CalveVan;

public class CommandIntent_RequestMACAddress : AbstractGetDataCommandIntent
{
    public const string NAME = "Get Mac Address";
    private const string SERIAL_API_REQUEST_MAC_ADDRESS = "rMAC";
    private const string SERIAL_API_RECEIVE_MAC_ADDRESS = "sMAC";

    CalveVan.SerialController controller;

    public override bool AllowTransmissionDuringRestrictedOutgoingBlock => true;

    public override string UniqueCommandID { get { return SERIAL_API_REQUEST_MAC_ADDRESS; } }

    public CommandIntent_RequestMACAddress(CalveVan.SerialController controller)
    {
        this.controller = controller;
    }

    protected override IExecutableCommand GetRequestCommand()
    {
        return new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REQUEST_MAC_ADDRESS);
    }

    protected override string GetIntentName()
    {
        return NAME;
    }

    protected override bool TryHandleDataResponse(object response, CalveVan.ISerialControllerCallbacks callbacks)
    {
        // Expected reply form is "sMAC,<12 hex characters>"; line endings are stripped before
        // splitting.
        string[] splitResult = (response as string).Replace("\n", "").Replace("\r", "").Split(new char[] { ',' });

        if (splitResult[0] != SERIAL_API_RECEIVE_MAC_ADDRESS) { return false; }

        string hexString = splitResult[1];

        if (hexString.Length != 12)
        {   
            Utils.Log("Hex string must be exactly 12 characters long.", LogLevel.Warning);
            return false;
        }

        byte[] macBytes = new byte[6];
        // Each pair of characters gives one byte, for example "A1B2C3D4E5F6" becomes 0xA1, 0xB2,
        // 0xC3, 0xD4, 0xE5, 0xF6.
        for (int i = 0; i < 6; i++)
        {
            macBytes[i] = System.Convert.ToByte(hexString.Substring(i * 2, 2), 16);
        }

        callbacks.OnReceivedMACAddress(controller, macBytes);
        return true;
    }
}
