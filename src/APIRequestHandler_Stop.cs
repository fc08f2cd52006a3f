/*
 * Handles a stop request by answering Accepted at once and returning a StopRequest, whose Excecute
 * turns serial communication off through SetLive(false).
 */
using CalveVan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;

public class APIRequestHandler_Stop : APIRequestHandlerBase
{
    public override IAPIRequestAction HandleRequest(HttpListenerContext context)
    {
        Utils.Log($"Received Request: Stop", LogLevel.Info);
        SendResponse(context, null, HttpResponseCode.Accepted);
        StopRequest stopRequest = new StopRequest();
        return stopRequest;
    }
}

public class StopRequest : IAPIRequestAction
{
    public void Excecute()
    {
        SerialCommsManager.Instance.SetLive(false);
    }
}
