/*
 * Serves a local HTTP API whose requests are answered on the main thread, never on the listener
 * thread. StartServer opens the listener and its queueing thread. Each frame, Update routes
 * waiting requests by path and method, then runs the follow-up actions handlers returned. The
 * server start and stop are announced with a live-changed UI event. Instance is found lazily and
 * forgotten when this object is destroyed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using CalveVan;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// The local HTTP API. Listens on 127.0.0.1 at the project's API port. The listener thread only
/// queues requests: Update hands each to the handler for its path on the main thread (handlers
/// reply at once, reading the program's state), then runs the actions the handlers returned.
/// </summary>
public class APIManager : MonoBehaviour
{
    private static APIManager _instance;
    public static APIManager Instance
    {
        get
        {
            // The first lookup searches the scene; the result is cached until this object is
            // destroyed.
            if (_instance == null)
            {
                _instance = FindObjectOfType<APIManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Route keys end in a slash because HandleContext adds one to request paths before the lookup.
    /// </summary>
    public const string ANIMATIONS_PATH = "/Animations/";
    public const string SELECTED_ANIMATION_PATH = "/Animations/Selected/";
    public const string PLAYBACK_STATE_PATH = "/PlaybackState/";
    public const string EXPORT_ANIMATIONS_PATH = "/Animations/Export/";
    public const string LIVE_CONTROL_INPUT_PATH = "/LiveControl/Input/";
    public const string STOP_PATH = "/Stop/";

    /// <summary>
    /// Each path maps to the HTTP methods it accepts and its handler; keys compare without regard
    /// to case.
    /// </summary>
    private readonly Dictionary<string, (string[] methods, IAPIRequestHandler handler)> routes = new Dictionary<string, (string[], IAPIRequestHandler)>(StringComparer.OrdinalIgnoreCase)
    {
        { ANIMATIONS_PATH, (new[] { "GET" }, new APIRequestHandler_GetAnimations()) },
        { SELECTED_ANIMATION_PATH, (new[] { "GET" }, new APIRequestHandler_SelectedAnimation()) },
        { PLAYBACK_STATE_PATH, (new[] { "GET" }, new APIRequestHandler_GetPlaybackState()) },
        { EXPORT_ANIMATIONS_PATH, (new[] { "GET", "POST" }, new APIRequestHandler_ExportAnimations()) },
        { LIVE_CONTROL_INPUT_PATH, (new[] { "POST", "PUT" }, new APIRequestHandler_SetLiveControlInput()) },
        { STOP_PATH, (new[] { "POST", "PUT" }, new APIRequestHandler_Stop()) },
    };

    /// <summary>
    /// The listener thread fills this queue and Update empties it, hence the concurrent queue.
    /// pendingActions is touched only from the main thread.
    /// </summary>
    private readonly ConcurrentQueue<HttpListenerContext> pendingRequests = new ConcurrentQueue<HttpListenerContext>();
    private readonly Queue<IAPIRequestAction> pendingActions = new Queue<IAPIRequestAction>();
    private HttpListener listener;
    private Thread listenerThread;

    public bool ServerLive => listener != null && listener.IsListening;

    /// <summary>
    /// The port the server listens on while live.
    /// </summary>
    public int Port { get; private set; }

    /// <summary>
    /// Does nothing while live. On failure (port taken, bad port) the server stays down; callers
    /// check ServerLive afterwards.
    /// </summary>
    public void StartServer()
    {
        if (ServerLive)
        {
            return;
        }
        int port = ProjectDefaults.Instance.defaults.apiPort;
        // The field is set only after Start succeeds, so a failed start leaves ServerLive false.
        HttpListener newListener = new HttpListener();
        try
        {
            newListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            newListener.Start();
        }
        catch (Exception e)
        {
            Utils.Log("Unable to start API server on port " + port + ": " + e.Message, LogLevel.Error);
            newListener.Close();
            return;
        }
        listener = newListener;
        Port = port;
        // The thread gets its own listener rather than reading the field, so after CloseServer it
        // still sees the closed listener and exits. As a background thread it does not keep the
        // process alive.
        listenerThread = new Thread(() => Listen(newListener)) { IsBackground = true, Name = "API server" };
        listenerThread.Start();
        Utils.Log("API server live on http://127.0.0.1:" + port + "/", LogLevel.Info);
        EventsManager.Instance.SendEvent(new UIEvent_APIServerLiveChanged(true));
    }

    public void CloseServer()
    {
        if (listener == null)
        {
            return;
        }
        // Clearing the field first makes ServerLive false at once, and a later StartServer builds
        // a fresh listener.
        HttpListener oldListener = listener;
        listener = null;
        listenerThread = null;
        try
        {
            oldListener.Close();
        }
        catch (Exception e)
        {
            Utils.Log("Error closing API server: " + e.Message, LogLevel.Warning);
        }
        // Requests still waiting went with the closed listener.
        while (pendingRequests.TryDequeue(out _)) { }
        // Actions returned by handlers but not yet run are dropped too.
        pendingActions.Clear();
        Utils.Log("API server closed", LogLevel.Info);
        // This is checked because the method also runs from OnDestroy.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_APIServerLiveChanged(false));
        }
    }

    private void Listen(HttpListener activeListener)
    {
        while (activeListener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = activeListener.GetContext();
            }
            catch (Exception)
            {
                // Closing the listener ends the wait with an exception.
                return;
            }
            pendingRequests.Enqueue(context);
        }
    }

    /// <summary>
    /// Routes one request on the main thread. Paths match without regard to case or a missing
    /// trailing slash.
    /// </summary>
    public void HandleContext(HttpListenerContext context)
    {
        // For example, "/stop" becomes "/stop/", which matches STOP_PATH.
        string path = context.Request.Url.AbsolutePath;
        if (!path.EndsWith("/"))
        {
            path += "/";
        }
        if (!routes.TryGetValue(path, out var route))
        {
            Utils.Log("API request for unknown path " + path, LogLevel.Info);
            APIRequestHandlerBase.SendResponse(context, null, APIRequestHandlerBase.HttpResponseCode.NotFound, "Unknown request " + path);
            return;
        }
        // Methods compare upper-cased, so "post" is accepted for "/Stop/". A wrong method gets 405
        // with text such as "Use POST or PUT for /Stop/".
        if (Array.IndexOf(route.methods, context.Request.HttpMethod.ToUpperInvariant()) < 0)
        {
            APIRequestHandlerBase.SendResponse(context, null, APIRequestHandlerBase.HttpResponseCode.MethodNotAllowed, "Use " + string.Join(" or ", route.methods) + " for " + path);
            return;
        }
        try
        {
            // The handler replies itself. Work it leaves for later comes back as an action, run
            // after all of this frame's requests.
            IAPIRequestAction action = route.handler.HandleRequest(context);
            if (action != null)
            {
                pendingActions.Enqueue(action);
            }
        }
        catch (Exception e)
        {
            Utils.Log("API request " + path + " failed: " + e, LogLevel.Error);
            // A handler that throws gets a 500 reply carrying the exception message.
            APIRequestHandlerBase.SendResponse(context, null, APIRequestHandlerBase.HttpResponseCode.InternalServerError, e.Message);
        }
    }

    private void Update()
    {
        // One received event is sent per frame that has requests, not one per request.
        if (!pendingRequests.IsEmpty)
        {
            EventsManager.Instance.SendEvent(new UIEvent_APIRequestRecieved());
            while (pendingRequests.TryDequeue(out HttpListenerContext context))
            {
                HandleContext(context);
            }
        }
        while (pendingActions.Count > 0)
        {
            IAPIRequestAction action = pendingActions.Dequeue();
            // A failing action is logged and the remaining actions still run.
            try
            {
                action.Excecute();
            }
            catch (Exception e)
            {
                Utils.Log("API action " + action.GetType().Name + " failed: " + e, LogLevel.Error);
            }
        }
    }

    private void OnDestroy()
    {
        CloseServer();
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
