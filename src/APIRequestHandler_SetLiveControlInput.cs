/*
 * Checks a request to set a live control input and hands the change back as a deferred action. The
 * handler needs a JSON body with an "identifier" string and a "value" from 0 to 1. It answers
 * Accepted at once and returns a ControlInputChangeRequest, whose Excecute pushes the value to
 * every REST API input provider in the active control scheme with a matching identifier.
 */
using CalveVan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;

public class APIRequestHandler_SetLiveControlInput : APIRequestHandlerBase
{
    public override IAPIRequestAction HandleRequest(HttpListenerContext context)
    {
        JObject body = null;
        if (context.Request.HasEntityBody)
        {
            body = GetRequestData(context.Request);
        }
        if(body == null)
        {
            Utils.Log($"Received Request: Set Input. Response: Error - Missing request data", LogLevel.Info);
            SendResponse(context, null, HttpResponseCode.BadRequest, "Missing request data");
            return null;
        }
        JToken identifierToken = null;
        string identifier = null;
        if (body.TryGetValue("identifier", out identifierToken))
        {
            try
            {
                // ToObject<string> also turns numbers and booleans into text; a JSON null yields a
                // null identifier, which the check below rejects.
                identifier = identifierToken.ToObject<string>();
            }
            catch
            {
                Utils.Log($"Received Request: Set Input. Response: Error - Invalid identifier format", LogLevel.Info);
                SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Input identifier not given as a string");
                return null;
            }
        }
        if (identifier == null)
        {
            Utils.Log($"Received Request: Set Input. Response: Error - Missing identifier", LogLevel.Info);
            SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "request has no identifier.");
            return null;
        }
        JToken valueToken = null;
        float? value = null;
        if (body.TryGetValue("value", out valueToken))
        {
            try
            {
                // A numeric string such as "0.5" also converts, while an object, array or
                // non-numeric text throws.
                value = valueToken.ToObject<float>();
            }
            catch
            {
                Utils.Log($"Received Request: Set Input. Response: Error - Invalid value format", LogLevel.Info);
                SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Input value not given as a parsable float");
                return null;
            }
        }
        if (value == null)
        {
            Utils.Log($"Received Request: Set Input. Response: Error - Missing value", LogLevel.Info);
            SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Request has no input value.");
            return null;
        }
        // Both bounds are inclusive: 0.0 and 1.0 pass, and 1.01 or -0.01 is rejected.
        if(value > 1.0f || value < 0.0f)
        {
            Utils.Log($"Received Request: Set Input. Response: Error - Value {(float)value} outside valid range", LogLevel.Info);
            SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Request input value is outside of 0.0f to 1.0f acceptable range.");
            return null;
        }

        Utils.Log($"Received Request: Set Input. Identifier: {identifier}, Value: {(float)value}", LogLevel.Info);
        ControlInputChangeRequest inputRequest = new ControlInputChangeRequest(identifier, (float)value);
        // Accepted is sent before the value is applied, so a missing control map is only logged
        // when the action runs, not reported to the client.
        SendResponse(context, null, HttpResponseCode.Accepted);
        return inputRequest;
    }
}

/// <summary>
/// Holds the identifier and value taken from the request until Excecute delivers them.
/// </summary>
public class ControlInputChangeRequest : IAPIRequestAction
{
    string identifier;
    float value;
    public ControlInputChangeRequest(string identifier, float value)
    {
        this.identifier = identifier;
        this.value = value;
    }
    public void Excecute()
    {
        bool hasInput = false;
        if (ControlSchemeManager.Instance.activeControlScheme != null)
        {
            // Every matching binding in every control map receives the value; the loops do not
            // stop at the first hit, so one identifier can drive several bindings.
            foreach (ILiveControlMap controlMap in ControlSchemeManager.Instance.activeControlScheme.GetControlMaps(false))
            {
                foreach (int bindingIndex in controlMap.GetAllBindingIndexes(true))
                {
                    if (controlMap.GetInputProviderAtBindingIndex(bindingIndex) is ControlMapInputProvider_RestAPI
                    && (controlMap.GetInputProviderAtBindingIndex(bindingIndex) as ControlMapInputProvider_RestAPI).inputIdentifier == identifier)
                    {
                        (controlMap.GetInputProviderAtBindingIndex(bindingIndex) as ControlMapInputProvider_RestAPI).RecieveValue(value);
                        hasInput = true;
                    }
                }
            }
        }
        // This warning also fires when no control scheme is active.
        if (!hasInput)
        {
            Utils.Log("No control map in active control scheme with API identifier: " + identifier, LogLevel.Warning);
        }
    }
}
