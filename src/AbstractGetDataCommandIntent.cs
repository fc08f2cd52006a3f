/*
 * Drives a three-step exchange for fetching data over the text protocol: send a request, wait for
 * an OK, accept one data response, then send OK and wait for a final OK. GetNextExecutableCommand
 * and HandleResponse share dataRequestState and the inherited txComplete and rxComplete flags, so
 * the caller has to alternate them. A command is only produced in the Init and SendFinalOK states,
 * and each response is checked against the state the previous command left behind. Subclasses
 * supply the request command, the name used for the closing OK, and the parsing of the data
 * response.
 */
using CalveVan;

public abstract class AbstractGetDataCommandIntent : AbstractBaseCommandIntent
{
    /// <summary>
    /// Text sent as the closing acknowledgement once the data has been accepted.
    /// </summary>
    private const string CONTINUE = "OK";
    public enum DataRequestState
    {
        Init,
        WaitingOnInitOK,
        WaitingOnData,
        SendFinalOK,
        WaitingOnFinalOK,
        Complete
    }
    private DataRequestState dataRequestState = DataRequestState.Init;

    /// <summary>
    /// Outside the Init and SendFinalOK states no command is built and null comes back, yet
    /// txComplete is still set to true. On Dynamixel links no command is sent, and rxComplete is
    /// set so no reply is awaited.
    /// </summary>
    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        IExecutableCommand command = null;

        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
                switch (dataRequestState)
                {
                    case DataRequestState.Init:
                        command = GetRequestCommand();
                        rxComplete = false;
                        dataRequestState = DataRequestState.WaitingOnInitOK;
                        break;
                    case DataRequestState.SendFinalOK:
                        command = new ExecutableCommand_CalveVanAPI(GetIntentName(), this, CONTINUE);
                        rxComplete = false;
                        dataRequestState = DataRequestState.WaitingOnFinalOK;
                        break;
                }
                break;
            case SerialCommunicationType.Dynamixel:
                rxComplete = true;
                break;
        }

        txComplete = true;

        return command;
    }

    public override bool HandleResponse(object response, CalveVan.ISerialControllerCallbacks callbacks)
    {
        if (rxComplete)
        {
            return false; //we dont want duplicate responses 
        }

        switch (dataRequestState)
        {
            case DataRequestState.WaitingOnInitOK:
                if (CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response))
                {
                    rxComplete = false;
                    dataRequestState = DataRequestState.WaitingOnData;
                    return true;
                }

                return false;
            case DataRequestState.WaitingOnData:
                if (TryHandleDataResponse(response, callbacks))
                {
                    // rxComplete is set here but txComplete is cleared, so the intent reports one
                    // more transmission pending. The next GetNextExecutableCommand call sends the
                    // closing OK and reopens reception.
                    rxComplete = true;
                    txComplete = false;
                    dataRequestState = DataRequestState.SendFinalOK;
                    return true;
                }
                return false;
            case DataRequestState.WaitingOnFinalOK:
                if (CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response))
                {
                    rxComplete = true;
                    txComplete = true;
                    dataRequestState = DataRequestState.Complete;
                    return true;
                }

                return false;
        }

        return false;
    }

    protected abstract IExecutableCommand GetRequestCommand();
    protected abstract string GetIntentName();
    protected abstract bool TryHandleDataResponse(object response, CalveVan.ISerialControllerCallbacks callbacks);
}
