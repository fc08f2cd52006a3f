/*
 * Relays a serial search controller's events to a SerialUIDSearchHelper without calling it from
 * inside the callbacks. Module reports, errors, stops and handshakes each enqueue a closure.
 * Update later runs those closures on its caller's thread, in arrival order. The helper therefore
 * hears nothing until Update is called, and callbacks with empty bodies forward nothing.
 */
using CalveVan;
using System;
using System.Collections.Concurrent;
using UnityEngine;

public class SerialCallbacksHandler_Search : ISerialControllerCallbacks
{
    SerialUIDSearchHelper uIDSearchHelper;

    /// <summary>
    /// ConcurrentQueue lets callbacks enqueue from any thread while Update dequeues without extra
    /// locking.
    /// </summary>
    ConcurrentQueue<Action> serialTimeEvents = new ConcurrentQueue<Action>();

    public bool dispose = false;

    public SerialCallbacksHandler_Search(SerialUIDSearchHelper uIDSearchHelper)
    {
        this.uIDSearchHelper = uIDSearchHelper;
    }

    /// <summary>
    /// Runs until the queue is empty, including closures enqueued while it runs. If one throws, the
    /// loop stops and the rest stay queued for the next call.
    /// </summary>
    public void Update()
    {
        Action res;
        while (serialTimeEvents.TryDequeue(out res))
            res();
    }


    public void OnControllerModulesReported(SerialController source, SerialControllerModules modules)
    {
        // The log line is written right away on the callback's thread, while the helper call below
        // waits for Update.
        Utils.Log("Modules complete for search controller on port: " + source.Port, LogLevel.Info);

        // The closure captures source and modules, so the helper gets these same references when
        // Update runs it.
        serialTimeEvents.Enqueue(() =>
        {
            uIDSearchHelper.HandleSearchControllerModules(source, modules);
        });
    }

    public void OnError(SerialController source, Exception error, bool isFatal)
    {
        Utils.Log("error on search controller with port : "+ source.Port, LogLevel.Info);
        serialTimeEvents.Enqueue(() =>
        {
            uIDSearchHelper.HandleSearchControllerError(source);
        });
    }

    public void OnControllerStopped(SerialController source, string portName)
    {
        serialTimeEvents.Enqueue(() =>
        {
            uIDSearchHelper.HandleControllerFullyStopped(source);
        });
    }

    public void OnHandshakeSuccessful(SerialController source, string driverVersion)
    {
        serialTimeEvents.Enqueue(() =>
        {
            uIDSearchHelper.HandleControllerHandshake(source);
        });
    }

    /// <summary>
    /// A wrong driver version reaches the same helper method as a successful handshake, and
    /// driverVersion is not passed on.
    /// </summary>
    public void OnHandshakeWrongVersion(SerialController source, string driverVersion)
    {
        serialTimeEvents.Enqueue(() =>
        {
            uIDSearchHelper.HandleControllerHandshake(source);
        });

    }

    /// <summary>
    /// This and the callbacks below satisfy the interface but do nothing, so these events never
    /// reach the helper.
    /// </summary>
    public void OnHandshakeTimeout(SerialController source)
    {
    }

    public void OnBridgeRegisteredRelayPeer(SerialController bridge, SerialController peer, int id)
    {
    }

    public void OnControllerReportedListenOnly(SerialController source)
    {
    }

    public void OnEffectorSyncComplete(SerialController source, string identifier)
    {
    }

    public void OnHardwareEffectorSignalReported(EffectorPart effectorPart, int position)
    {
    }

    public void OnIncomingRequest(SerialController source, string request)
    {
    }

    public void OnLog(string msg, long timeInMS, SerialController context, LogLevel logLevel)
    {
    }

    public void OnLog(LogMessage logMessage)
    {
    }

    public void OnReboot(SerialController source)
    {
    }

    public void OnLostPeer(SerialController source, string response)
    {
    }

    public void OnReceivedMACAddress(SerialController controller, byte[] address)
    {
    }

    public void OnSecondarySerialSuccessfulyOpened(SerialController controller, string port)
    {
    }

    public void OnSecondarySerialOpenError(SerialController controller, string port, Exception exc)
    {
    }

    public void OnSecondarySerialReadWriteError(SerialController controller, string port, Exception exc)
    {
    }

    public void OnSecondarySerialClosed(SerialController controller, string port)
    {
    }

    public void OnReceivedAudioEffectorStatus(BotMediaEffector mediaEffector, I2SExportedAudioStatus audioStatus)
    {
    }

    public void OnConfigurationChangeComplete(SerialController controller)
    {
    }
}
