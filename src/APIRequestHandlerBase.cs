using System;
using System.IO;
using System.Net;
using System.Text;
using CalveVan;
using Newtonsoft.Json.Linq;

/// <summary>
/// Shared parts of the local HTTP API handlers: reading a JSON body and writing a JSON reply with
/// a status code. An error message goes out as {"error": message}.
/// </summary>
public abstract class APIRequestHandlerBase : IAPIRequestHandler
{
    public enum HttpResponseCode
    {
        OK = 200,
        Accepted = 202,
        BadRequest = 400,
        NotFound = 404,
        MethodNotAllowed = 405,
        UnprocessableEntity = 422,
        InternalServerError = 500,
    }

    public abstract IAPIRequestAction HandleRequest(HttpListenerContext context);

    /// <summary>
    /// Returns null when the body can't be read or isn't a JSON object.
    /// </summary>
    protected static JObject GetRequestData(HttpListenerRequest request)
    {
        try
        {
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                return JToken.Parse(reader.ReadToEnd()) as JObject;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static void SendResponse(HttpListenerContext context, JObject body, HttpResponseCode code = HttpResponseCode.OK, string errorMessage = null)
    {
        if (body == null && errorMessage != null)
        {
            body = new JObject { { "error", errorMessage } };
        }
        HttpListenerResponse response = context.Response;
        try
        {
            response.StatusCode = (int)code;
            byte[] buffer = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body.ToString());
            if (body != null)
            {
                response.ContentType = "application/json; charset=utf-8";
            }
            response.ContentLength64 = buffer.Length;
            response.OutputStream.Write(buffer, 0, buffer.Length);
            response.OutputStream.Close();
        }
        catch (Exception e)
        {
            // The client may have gone away; there is nobody left to tell.
            Utils.Log("Unable to send API response: " + e.Message, LogLevel.Warning);
        }
    }
}
