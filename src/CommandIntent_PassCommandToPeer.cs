/*
 * Forwards an already-built command to a peer. The command is stamped with the "sR" relay prefix
 * and the peer id, sent once, and then told when a ready reply arrives.
 */
using CalveVan;

public class CommandIntent_PassCommandToPeer :
    AbstractBaseCommandIntent
{
    public const string RELAY_PREFIX = "sR";

    private IExecutableCommand peerCommand;
    private int peerID;

    public override string UniqueCommandID => RELAY_PREFIX;

    public CommandIntent_PassCommandToPeer(int peerID, IExecutableCommand peerCommand) : 
        base()
    {
        this.peerID = peerID;
        this.peerCommand = peerCommand;
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        if (txComplete)
        {
            return null;
        }

        // The wrapped command itself is returned after SetIDAndFinalizePeerCmd gives it the
        // prefix, the peer id and this intent. A second call returns null because txComplete is
        // then set.
        peerCommand.SetIDAndFinalizePeerCmd(RELAY_PREFIX, peerID, this);
        txComplete = true;
        return peerCommand;
    }

    public override bool HandleResponse(object response, ISerialControllerCallbacks callbacks)
    {
        if (rxComplete)
        {
            return false;
        }

        if (!(response is string))
        {
            return false;
        }

        string responseStr = (string)response;
        // Empty strings are ignored. Only a reply that ResponseIsReady accepts completes the
        // pass-through and notifies the wrapped command.
        if (responseStr == string.Empty)
        {
            return false;
        }

        if (CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response))
        {
            peerCommand.HandlePassThroughComplete();
            rxComplete = true;
            return true;
        }
        return false;
    }
}
