/*
 * Runs a small local HTTP server that answers JSON requests about animations and playback.
 * StartServer registers two loopback prefixes, starts an HttpListener and runs WaitForRequest
 * through StartCoroutineAsync; that loop blocks on each request in turn and hands it to
 * ProcessRequest. ProcessRequest routes by exact path to handlers that build a fixed JObject and
 * write it with SendResponseWithData. CloseServer cancels the task and stops the listener, and
 * Update logs the task's exception while it is in the error state.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using CielaSpike;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Text;

public class webTest : MonoBehaviour
{
    private HttpListener listener;
    private Task listeningTask;

    private const string CAN_ANIMATE_REQUEST = "/CanAnimate/";

    private const string ANIMATIONS_REQUEST = "/Animations/";

    private const string SELECTED_ANIMATION_REQUEST = "/Animations/Selected/";

    private const string ANIMATION_STATE_REQUEST = "/PlaybackState/";

    public void StartServer()
    {
        // A second call while a listener exists does nothing, so only one server runs per
        // component.
        if (listener != null)
        {
            return;
        }

        listener = new HttpListener();
        // The support check is only logged; the listener is started either way.
        if (!HttpListener.IsSupported)
        {
            Debug.Log("oh no");
        }
        else
        {
            Debug.Log("hooray");
        }

        listener.Prefixes.Add("http://localhost:59224/");
        listener.Prefixes.Add("http://127.0.0.1:59224/");
        listener.Start();
        Debug.Log("server started");
        this.StartCoroutineAsync(WaitForRequest(), out listeningTask);
    }

    public void CloseServer()
    {
        // Stopping the listener makes the blocked GetContext call throw, which ends the request
        // loop.
        if (listeningTask != null)
        {
            Debug.Log("cancel task");
            listeningTask.Cancel();
        }

        if (listener != null)
        {
            listener.Stop();
        }
        listener = null;
        listeningTask = null;
        Debug.Log("close server");
    }

    public void OnDestroy()
    {
        CloseServer();
    }

    void Update()
    {
        if (listeningTask != null)
        {
            // This runs every frame, so the exception is logged again on each frame while the task
            // stays in the error state.
            if (listeningTask.State == TaskState.Error)
            {
                Debug.Log(listeningTask.Exception);
            }
        }
    }

    IEnumerator WaitForRequest()
    {
        // Any exception, whether from a stopped listener or from a handler, ends the loop for
        // good. StartServer returns early while the listener is still set, so CloseServer must run
        // before a restart.
        bool keepWaiting = true;

        while (keepWaiting)
        {
            try
            {
                Debug.Log("[Async] waiting for request");
                ProcessRequest(listener.GetContext());
            }
            catch
            {
                keepWaiting = false;
            }
        }

        yield return null;
    }

    void ProcessRequest(HttpListenerContext context)
    {
        var request = context.Request;
        Debug.Log(request.HttpMethod);

        // Paths must match exactly, trailing slash included: "/Animations" without the slash falls
        // to the 404 branch, and "/Animations/Selected/" reaches only its own case.
        switch (context.Request.Url.AbsolutePath)
        {
            case CAN_ANIMATE_REQUEST:
                HandleRequest_CanAnimate(context); 
                break;
            case ANIMATIONS_REQUEST:
                HandleRequest_GetAnimations(context); 
                break;
            case SELECTED_ANIMATION_REQUEST:
                HandleRequest_SelectedAnimation(context);
                break;
            case ANIMATION_STATE_REQUEST:
                // Only GET and PUT are handled here; for any other method nothing is written.
                if (request.HttpMethod == "GET")
                {
                    HandleRequest_GetPlaybackState(context);
                }
                else if (request.HttpMethod == "PUT")
                {
                    HandleRequest_ChangePlaybackState(context);
                }
                break;
            default:
                Debug.Log("unknown request " + context.Request.Url.AbsolutePath);
                context.Response.StatusCode = 404;
                context.Response.Close();
                break;
        }
    }

    /// <summary>
    /// The body is decoded with the request's own encoding and parsed as a JSON object. Any
    /// failure, including an empty or non-object body, yields null.
    /// </summary>
    private JObject GetRequestData(HttpListenerRequest request)
    {
        JObject requestJSON = null;
        try
        {
            System.IO.Stream body = request.InputStream;
            System.Text.Encoding encoding = request.ContentEncoding;
            System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding);
            string s = reader.ReadToEnd();
            body.Close();
            reader.Close();
            requestJSON = JObject.Parse(s);
        }
        catch
        {
        }

        return requestJSON;
    }

    private void SendResponseWithData(HttpListenerContext context, JObject responseData)
    {
        //build response data
        HttpListenerResponse response = context.Response;
        // The length is set from the UTF-8 byte count before writing, since the header has to be
        // fixed before the body is sent. Closing the output stream completes the response.
        var responseString = responseData.ToString();
        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
        response.ContentLength64 = buffer.Length;
        System.IO.Stream output = response.OutputStream;
        response.StatusCode = 200;
        output.Write(buffer, 0, buffer.Length);
        output.Close();
    }

    private void HandleRequest_CanAnimate(HttpListenerContext context)
    {
        Debug.Log("Can animate request");

        JObject obj = new JObject();
        obj.Add("canAnimate", true);

        SendResponseWithData(context, obj);
    }

    private void HandleRequest_GetAnimations(HttpListenerContext context)
    {
        Debug.Log("Animations request");


        JObject obj = new JObject();

        JArray animations = new JArray();

        animations.Add("Dance");
        animations.Add("Boogie");
        animations.Add("Get Down");

        obj.Add("animations", animations);

        SendResponseWithData(context, obj);
    }

    private void HandleRequest_SelectedAnimation(HttpListenerContext context)
    {
        Debug.Log("Selected Animation request");


        JObject obj = new JObject();

        obj.Add("selectedAnimationIndex", 1);
        obj.Add("selectedAnimationName", "Boogie");

        SendResponseWithData(context, obj);
    }

    private void HandleRequest_GetPlaybackState(HttpListenerContext context)
    {
        Debug.Log("Get Animation State request");

        JObject obj = new JObject();

        obj.Add("selectedAnimationIndex", 1);
        obj.Add("selectedAnimationName", "Boogie");

        obj.Add("isPlaying", false);
        // Both values are in milliseconds, as the key names state: 1300 ms into a 450300 ms
        // animation.
        obj.Add("playbackTimeInMS", 1300);
        obj.Add("durationInMS", 450300);
        obj.Add("looping", false);

        SendResponseWithData(context, obj);
    }

    private void HandleRequest_ChangePlaybackState(HttpListenerContext context)
    {
        Debug.Log("Change Playback request");

        JObject requestObject = null;

        // A body must be present and parse to a JSON object; otherwise the client gets 400 and the
        // response is closed.
        if (context.Request.HasEntityBody)
        {
            Debug.Log("getting request data");
            requestObject = GetRequestData(context.Request);
        }

        if (requestObject == null)
        {
            Debug.Log("missing request JSON "+context.Request.Url.AbsolutePath);
            context.Response.StatusCode = 400;
            context.Response.Close();
            return;
        }

        // The reply repeats the selected index and name returned by the other handlers.
        JObject obj = new JObject();

        obj.Add("selectedAnimationIndex", 1);
        obj.Add("selectedAnimationName", "Boogie");

        SendResponseWithData(context, obj);
    }
}
