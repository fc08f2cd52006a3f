/*
 * Registers a relay peer by MAC address through the "rCtrl" command, then accepts a reply starting
 * with "rlyId" that carries a relay id. GetRequestCommand formats the MAC as a hex string.
 * TryHandleDataResponse parses the id and reports the bridge, the peer and the id through
 * OnBridgeRegisteredRelayPeer.
 */
using System;
using CalveVan;

public class CommandIntent_RegisterRelayController :
    AbstractGetDataCommandIntent
{
    private const string SERIAL_API_REGISTER_RELAY_CONTROLLER = "rCtrl";
    private const string REG_RELAY_ID_RESPONSE_PREFIX = "rlyId";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register Relay Controller";
#endregion

    private SerialController bridge;
    private SerialController peer;
    private byte[] macToRegister;


    public override string UniqueCommandID => SERIAL_API_REGISTER_RELAY_CONTROLLER;

    public CommandIntent_RegisterRelayController(SerialController bridge, SerialController peer, byte[] macToRegister) : 
        base()
    {
        this.bridge = bridge;
        this.peer = peer;
        this.macToRegister = macToRegister;
    }

    protected override IExecutableCommand GetRequestCommand()
    {
        // BitConverter produces dash-separated hex pairs, and removing the dashes leaves a plain
        // string. For example, the bytes {0x0A, 0xFF} become "0AFF".
        string macStr = BitConverter.ToString(macToRegister);
        macStr = macStr.Replace("-", "");
        return new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_RELAY_CONTROLLER, macStr);
    }

    protected override string GetIntentName()
    {
        return NAME;
    }

    protected override bool TryHandleDataResponse(object response, ISerialControllerCallbacks callbacks)
    {
        if(!(response is string))
        {
            return false;
        }

        string responseStr = (response as string).Trim();
        // The reply is trimmed first, so surrounding whitespace or line endings do not stop the
        // prefix match.
        if (!responseStr.StartsWith(REG_RELAY_ID_RESPONSE_PREFIX))
        {
            return false;
        }

        string[] responseSplit = responseStr.Split(',');
        // At least two comma-separated fields are needed. For example, "rlyId,7" reports relay id
        // 7, while "rlyId" alone is logged and rejected.
        if(responseSplit.Length <= 1)
        {
            Utils.Log("Invalid relay id response, two few params", LogLevel.Warning);
            return false;
        }

        int relayId = 0;
        if (int.TryParse(responseSplit[1], out relayId))
        {
            callbacks.OnBridgeRegisteredRelayPeer(bridge, peer, relayId);
            return true;
        }
        else
        {
            Utils.Log("Invalid relay id response, not an int", LogLevel.Warning);
            return false;
        }
    }
}
