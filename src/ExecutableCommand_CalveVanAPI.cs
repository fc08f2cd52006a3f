/*
 * Represents one text command of the comma-separated protocol. The constructor's tokens are
 * formatted with invariant culture and joined into Raw, which also serves as Dump and as the basis
 * for equality. A command can be flagged as a relay peer and then finalized, which prefixes Raw
 * once with a relay prefix and id so it can travel through a bridge controller. The pass-through
 * intent it records is cleared again by HandlePassThroughComplete.
 */
using System;
using CalveVan;

public class ExecutableCommand_CalveVanAPI : IExecutableCommand
{
    // Variables for use when this command is to be wrapped by a relay communication
    private SerialController peerController = null;
    private SerialController bridgeController = null;
    private bool hasBeenRelayConverted = false;
    private CommandIntent_PassCommandToPeer passThroughIntent = null;
    private ICommandIntent originatingIntent = null;

    public string Raw { get; private set; }

    public string Name { get; }
    public string Dump => Raw;

    public ICommandIntent OriginatingIntent => originatingIntent;

    public CommandIntent_PassCommandToPeer PassThroughIntent => passThroughIntent;

    public SerialController PassThroughBridge => bridgeController;
    public SerialController PassThroughPeer => peerController;

    public ExecutableCommand_CalveVanAPI(string name, ICommandIntent originatingIntent, params object[] tokens)
    {
        Name = name;
        this.originatingIntent = originatingIntent;
        this.Raw = this.CreateRaw(tokens);
    }

    public ExecutableCommand_CalveVanAPI(string name, ICommandIntent originatingIntent, DriverSignalPrecision signalPrecision, params object[] tokens)
    {
        Name = name;
        this.Raw = this.CreateRaw(tokens, signalPrecision);
        this.originatingIntent = originatingIntent;
    }

    /// <summary>
    /// Joins the tokens with commas, so tokens upE, s1 and 5 give upE,s1,5. A single token yields
    /// just that token. The tokens array must hold at least one entry, because tokens[0] is always
    /// read.
    /// </summary>
    protected string CreateRaw(object[] tokens, DriverSignalPrecision signalPrecision = DriverSignalPrecision.Default)
    {
        string raw = Stringify(tokens[0], signalPrecision);
        for (int i = 1; i <= tokens.Length - 2; i++)
        {
            raw += "," + Stringify(tokens[i], signalPrecision);
        }
        if(tokens.Length > 1)
        {
            raw += "," + Stringify(tokens[tokens.Length - 1], signalPrecision);
        }
        return raw;
    }

    private string Stringify(object token, DriverSignalPrecision signalPrecision)
    {
        if (token is float)
        {
            // Float_32 keeps the full invariant float text. Any other precision rounds to at most
            // three decimals, so 1.23456f gives 1.235 and 2f gives 2.
            if(signalPrecision == DriverSignalPrecision.Float_32)
            {
                return ((float)token).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return ((float)token).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        else if(token is bool)
        {
            // Booleans are written as 1 or 0.
            return ((bool)token? 1 : 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            // Everything else, including doubles and integers, goes through Convert.ToString with
            // invariant culture, so a null token becomes an empty field.
            return Convert.ToString(token, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public override bool Equals(Object obj)
    {
        ExecutableCommand_CalveVanAPI other = obj as ExecutableCommand_CalveVanAPI;
        if (other == null)
        {
            return false;
        }
        // Equality and the hash code both follow Raw. SetIDAndFinalizePeerCmd rewrites Raw, so a
        // command compares differently before and after relay conversion.
        return Raw.Equals(other.Raw);
    }

    public override int GetHashCode()
    {
        return Raw == null ? 0 : Raw.GetHashCode();
    }

    public static bool operator ==(ExecutableCommand_CalveVanAPI left, ExecutableCommand_CalveVanAPI right)
    {
        return Object.Equals(left, right);
    }

    public static bool operator !=(ExecutableCommand_CalveVanAPI left, ExecutableCommand_CalveVanAPI right)
    {
        return !Object.Equals(left, right);
    }


    public override string ToString()
    {
        return Raw + " (" + this.GetType().Name + ")";
    }


    public void FlagAsRelayPeer(SerialController peerController, SerialController bridgeController)
    {
        this.peerController = peerController;
        this.bridgeController = bridgeController;
    }

    /// <summary>
    /// Does nothing unless FlagAsRelayPeer set a peer first. The pass-through intent is replaced on
    /// every call, but the prefix is added only once: with prefix P and id 12, Raw upE,s1,5 becomes
    /// P,12,upE,s1,5.
    /// </summary>
    public void SetIDAndFinalizePeerCmd(string prefix, int id, CommandIntent_PassCommandToPeer passThroughIntent)
    {
        if (peerController == null)
        {
            Utils.Log("Attempting to convert an exe command to relay that has not been flagged", LogLevel.Info);
            return;
        }

        this.passThroughIntent = passThroughIntent;

        if (hasBeenRelayConverted)
        {
            // Already been converted
            return;
        }

        Raw = prefix + "," + id.ToString() + "," + Raw;

        hasBeenRelayConverted = true;
    }

    public void HandlePassThroughComplete()
    {
        passThroughIntent = null;
    }

    public bool IsRelayPeer
    {
        get { return peerController != null; }
    }
}
