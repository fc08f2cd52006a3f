using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CalveVan;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// The local HTTP API. Listens on 127.0.0.1 at the project's API port. The listener thread only
/// queues requests: Update hands each to the handler for its path on the main thread (handlers
/// reply at once, reading the program's state), then runs the actions the handlers returned.
/// The API port itself is a plain socket that hands each connection on to the listener, on a free
/// loopback port, adding the zero length that a body-less PUT or POST leaves out (the listener
/// would refuse such a request with 411 before the program sees it).
/// </summary>
public class APIManager : MonoBehaviour
{
    private static APIManager _instance;
    public static APIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<APIManager>();
            }
            return _instance;
        }
    }

    public const string ANIMATIONS_PATH = "/Animations/";
    public const string SELECTED_ANIMATION_PATH = "/Animations/Selected/";
    public const string PLAYBACK_STATE_PATH = "/PlaybackState/";
    public const string EXPORT_ANIMATIONS_PATH = "/Animations/Export/";
    public const string LIVE_CONTROL_INPUT_PATH = "/LiveControl/Input/";
    public const string STOP_PATH = "/Stop/";

    private readonly Dictionary<string, (string[] methods, IAPIRequestHandler handler)> routes = new Dictionary<string, (string[], IAPIRequestHandler)>(StringComparer.OrdinalIgnoreCase)
    {
        { ANIMATIONS_PATH, (new[] { "GET" }, new APIRequestHandler_GetAnimations()) },
        { SELECTED_ANIMATION_PATH, (new[] { "GET" }, new APIRequestHandler_SelectedAnimation()) },
        { PLAYBACK_STATE_PATH, (new[] { "GET" }, new APIRequestHandler_GetPlaybackState()) },
        { EXPORT_ANIMATIONS_PATH, (new[] { "GET", "POST" }, new APIRequestHandler_ExportAnimations()) },
        { LIVE_CONTROL_INPUT_PATH, (new[] { "POST", "PUT" }, new APIRequestHandler_SetLiveControlInput()) },
        { STOP_PATH, (new[] { "POST", "PUT" }, new APIRequestHandler_Stop()) },
    };

    private readonly ConcurrentQueue<HttpListenerContext> pendingRequests = new ConcurrentQueue<HttpListenerContext>();
    private readonly Queue<IAPIRequestAction> pendingActions = new Queue<IAPIRequestAction>();
    private HttpListener listener;
    private Thread listenerThread;
    private TcpListener front;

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
        HttpListener newListener = new HttpListener();
        TcpListener newFront = null;
        try
        {
            newFront = new TcpListener(IPAddress.Loopback, port);
            newFront.Start();
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int listenerPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            newListener.Prefixes.Add("http://127.0.0.1:" + listenerPort + "/");
            newListener.Start();
            new Thread(() => Accept(newFront, listenerPort)) { IsBackground = true, Name = "API port" }.Start();
        }
        catch (Exception e)
        {
            Utils.Log("Unable to start API server on port " + port + ": " + e.Message, LogLevel.Error);
            newListener.Close();
            newFront?.Stop();
            return;
        }
        listener = newListener;
        front = newFront;
        Port = port;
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
        HttpListener oldListener = listener;
        listener = null;
        listenerThread = null;
        try
        {
            front.Stop();
            oldListener.Close();
        }
        catch (Exception e)
        {
            Utils.Log("Error closing API server: " + e.Message, LogLevel.Warning);
        }
        // Requests still waiting went with the closed listener.
        while (pendingRequests.TryDequeue(out _)) { }
        pendingActions.Clear();
        Utils.Log("API server closed", LogLevel.Info);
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

    private static void Accept(TcpListener activeFront, int listenerPort)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = activeFront.AcceptTcpClient();
            }
            catch (Exception)
            {
                // Stopping the socket ends the wait with an exception.
                return;
            }
            Task.Run(() => Relay(client, listenerPort));
        }
    }

    private static async Task Relay(TcpClient client, int listenerPort)
    {
        using (client)
        using (TcpClient inner = new TcpClient())
        {
            try
            {
                await inner.ConnectAsync(IPAddress.Loopback, listenerPort);
                NetworkStream from = client.GetStream();
                NetworkStream to = inner.GetStream();
                // The request head, up to its blank line.
                StringBuilder head = new StringBuilder();
                byte[] one = new byte[1];
                while (!head.ToString().EndsWith("\r\n\r\n") && await from.ReadAsync(one, 0, 1) == 1)
                {
                    head.Append((char)one[0]);
                }
                if (!Regex.IsMatch(head.ToString(), "^(content-length|transfer-encoding):", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                {
                    head.Insert(Math.Max(0, head.Length - 2), "Content-Length: 0\r\n");
                }
                byte[] bytes = Encoding.Latin1.GetBytes(head.ToString());
                await to.WriteAsync(bytes, 0, bytes.Length);
                await Task.WhenAny(from.CopyToAsync(to), to.CopyToAsync(from));
            }
            catch (Exception)
            {
                // A client that went away has nobody left to answer.
            }
        }
    }

    /// <summary>
    /// Routes one request on the main thread. Paths match without regard to case or a missing
    /// trailing slash.
    /// </summary>
    public void HandleContext(HttpListenerContext context)
    {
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
        if (Array.IndexOf(route.methods, context.Request.HttpMethod.ToUpperInvariant()) < 0)
        {
            APIRequestHandlerBase.SendResponse(context, null, APIRequestHandlerBase.HttpResponseCode.MethodNotAllowed, "Use " + string.Join(" or ", route.methods) + " for " + path);
            return;
        }
        try
        {
            IAPIRequestAction action = route.handler.HandleRequest(context);
            if (action != null)
            {
                pendingActions.Enqueue(action);
            }
        }
        catch (Exception e)
        {
            Utils.Log("API request " + path + " failed: " + e, LogLevel.Error);
            APIRequestHandlerBase.SendResponse(context, null, APIRequestHandlerBase.HttpResponseCode.InternalServerError, e.Message);
        }
    }

    private void Update()
    {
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
