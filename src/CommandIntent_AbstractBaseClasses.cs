/*
 * Base classes for command intents, which produce commands for a link and judge the replies.
 * AbstractBaseCommandIntent holds the txComplete and rxComplete flags that subclasses set while
 * building commands and that the default HandleResponse sets from an "OK" reply.
 * AbstractMessageOnlyCommandIntent turns that into a one-shot message with an optional identifier.
 * AbstractBaseDynamixelOnlyCommandIntent covers intents that expect no reply at all.
 */
using CalveVan;

public abstract class AbstractBaseCommandIntent : ICommandIntent
{
    protected bool txComplete;
    protected bool rxComplete;
    protected CommandIntent_PassCommandToPeer bridgePassThroughToPeerIntent;

    public abstract string UniqueCommandID { get;}
    public abstract IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS);

    public virtual bool IsTxComplete { get { return txComplete; } }
    public virtual bool IsRxComplete { get { return rxComplete; } }

    public virtual bool AllowTransmissionDuringRestrictedOutgoingBlock
    {
        get { return false; }
    }

    public virtual bool AllowTransmissionDuringInvalidDriverVersionBlock
    {
        get { return false; }
    }

    /// <summary>
    /// No setter exists and nothing here assigns it, so it reads null unless a subclass overrides
    /// it.
    /// </summary>
    public virtual string Payload { get;}

    public void AssociateBridgePassThroughToPeerIntent(CommandIntent_PassCommandToPeer peerPassThroughIntent)
    {
        bridgePassThroughToPeerIntent = peerPassThroughIntent;
    }

    /// <summary>
    /// The command argument is not consulted; the answer is the intent-wide rxComplete flag.
    /// </summary>
    public virtual bool ExecutableCommandIsRXComplete(IExecutableCommand command)
    {
        return IsRxComplete;
    }

    public virtual bool HandleResponse(object response, CalveVan.ISerialControllerCallbacks callbacks)
    {
        if (rxComplete)
        {
            return false; //we dont want duplicate responses 
        }

        // Non-string or empty replies are ignored without touching rxComplete, so the intent keeps
        // waiting. The test reads as (response is string) == false.
        if (response is string == false || (string)response == string.Empty)
        {
            return false;
        }

        // A reply starting with "OK" sets rxComplete and returns true; any other non-empty string
        // returns false and leaves rxComplete false.
        return CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response, out rxComplete);
    }
}

public abstract class AbstractMessageOnlyCommandIntent : AbstractBaseCommandIntent
{
    readonly bool useIdentifier;
    protected string identifier;

    protected abstract string GetName();
    protected abstract string GetCommandCode();

    /// <summary>
    /// Choosing this constructor makes every command carry the identifier, even when the value
    /// passed is null or empty.
    /// </summary>
    protected AbstractMessageOnlyCommandIntent(string identifier) : base()
    {
        this.identifier = identifier;
        useIdentifier = true;
    }

    protected AbstractMessageOnlyCommandIntent() : base()
    {
        useIdentifier = false;
    }

    /// <summary>
    /// The command code doubles as the ID, so all instances of one subclass share it.
    /// </summary>
    public override string UniqueCommandID
    {
        get { return GetCommandCode(); }
    }

    /// <summary>
    /// Each call builds the full message again, and txComplete is set on every path, so one call
    /// finishes transmission. On Dynamixel links no command is returned, and rxComplete is set so
    /// no reply is awaited.
    /// </summary>
    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        IExecutableCommand command = null;

        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
                if (useIdentifier)
                {
                    command = new ExecutableCommand_CalveVanAPI(GetName(), this, GetCommandCode(), identifier);
                }
                else
                {
                    command = new ExecutableCommand_CalveVanAPI(GetName(), this, GetCommandCode());
                }
                break;
            case SerialCommunicationType.Dynamixel:
                rxComplete = true;
                break;
        }
   
        txComplete = true;

        return command;
    }
}

public abstract class AbstractBaseDynamixelOnlyCommandIntent : ICommandIntent
{

    protected bool txComplete;

    public abstract IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS);

    public virtual bool IsTxComplete { get { return txComplete; } }

    /// <summary>
    /// Always true: these intents never wait on a reply, and HandleResponse rejects every response.
    /// </summary>
    public virtual bool IsRxComplete { get { return true; } }

    public string UniqueCommandID
    {
        get { return string.Empty; }
    }

    public bool AllowTransmissionDuringRestrictedOutgoingBlock
    {
        get { return false; }
    }

    public bool AllowTransmissionDuringInvalidDriverVersionBlock
    {
        get { return false; }
    }

    public bool ExecutableCommandIsRXComplete(IExecutableCommand command)
    {
        return IsRxComplete;
    }

    public void AssociateBridgePassThroughToPeerIntent(CommandIntent_PassCommandToPeer peerPassThroughIntent)
    {
    }

    public virtual bool HandleResponse(object response, CalveVan.ISerialControllerCallbacks callbacks)
    {
        return false;
    }

}
