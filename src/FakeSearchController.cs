/*
 * Runs a short-lived serial controller on one port to probe for hardware, then shuts it down. The
 * constructor builds a SerialController from fixed callbacks that name it after the port and
 * otherwise return false, null or nothing. It then starts the controller at 115200 baud and
 * records the start time. Update must be called repeatedly: once the modules response arrives or
 * SEARCH_TIME elapses it stops the controller and starts a close wait, and after PORT_CLOSE_TIME
 * it marks the port released. The Recieve methods store results reported from outside, and
 * HandlePortClosed or Abort finish early.
 */
using CalveVan;
using System;
using UnityEngine;
using JalveVio.Bottango.Articulation;

public class FakeSearchController 
{
    public string port = string.Empty;
    public string namedBoard = string.Empty;
    public SerialController controller;
    public byte[] uid;
    public bool handshake;

    /// <summary>
    /// Both limits are compared with differences of SerialTime.Now readings.
    /// </summary>
    const int SEARCH_TIME = 5 * 1000;
    const int PORT_CLOSE_TIME = 2 * 1000;

    long searchStartTime;
    long portCloseStartTime;
    bool closing;
    /// <summary>
    /// Set by HandlePortClosed, Abort or the close-wait timeout, after which Update does nothing.
    /// </summary>
    public bool fullyClosed { get; private set; }
    bool modulesReceived;

    public FakeSearchController(string port, string versionNumber, int APIVersion, ISerialControllerCallbacks callbacks)
    {
        Func<string> getName = () => { return "Fake Controller: " + port; };
        Func<ISerialHardwareConfiguration, bool> validityTest = (ISerialHardwareConfiguration config) => { return false; };
        Func<int?> getPin = () => { return null; };
        Action connectCommand = () => {};

        Func<SerialController, byte[]> generateUID = (SerialController) => { return null; };
        Func<bool> supportsArdwino = () => { return false; };

        SerialControllerConfiguration config = new SerialControllerConfiguration(getName, validityTest, getPin, connectCommand, generateUID, supportsArdwino, 0);

        controller = new SerialController(config);
        this.port = port;

        var startArgs = new BridgeStartArguments_Serial();
        startArgs.baudRate = 115200;
        Debug.Log("todo: defaults on uid search?");
        startArgs.portName = port;
        startArgs.VersionNumber = versionNumber;
        startArgs.APIVersion = APIVersion;

        SerialControllerLoopConfiguration loopConfig = new SerialControllerLoopConfiguration();
        loopConfig.BridgeStartArguments = startArgs;
        loopConfig.serialCommunicationType = SerialCommunicationType.Serial;
        loopConfig.portDisplayName = port + " FAKE";

        CommandConfiguration_CalveVanAPI commandConfig = new CommandConfiguration_CalveVanAPI();
        // The lambda reads controller when it is called, so it uses the controller created above.
        commandConfig.GetLastSyncTime = () => { return controller.GetLastTimeSyncMS(); };

        controller.Start(loopConfig, commandConfig, callbacks);
        searchStartTime = SerialTime.Now;
    }

    public void Update()
    {
        if (fullyClosed) { return; }

        // With a search start of 0 and no modules, Update at 4999 does nothing and at 5000 stops
        // the controller; if no close callback arrives, the first Update at 7000 or later sets
        // fullyClosed.
        if (modulesReceived || (SerialTime.Now - searchStartTime >= SEARCH_TIME))
        {
            if (!closing)
            {
                if (modulesReceived)
                { Utils.Log("Search controller captured full modules response, beginning close on port: " + port, LogLevel.Info); }
                else
                { Utils.Log("Search controller timed out, beginning close on port: " + port, LogLevel.Warning); }

                controller.Stop();
                portCloseStartTime = SerialTime.Now;
                closing = true;
            }
            else
            {
                if (SerialTime.Now - portCloseStartTime >= PORT_CLOSE_TIME)
                {
                    Utils.Log("Search controller close wait timed out, releasing ownership on port: " + port, LogLevel.Warning);
                    fullyClosed = true;
                }
            }
        }
    }

    public void HandlePortClosed()
    {
        Utils.Log("Search controller fully closed on port: " + port, LogLevel.Info);
        fullyClosed = true;
    }

    public void RecieveHandshake()
    {
        handshake = true;
    }

    public void RecieveUID(byte[] uid)
    {
        this.uid = uid;
    }

    public void RecieveModules()
    {
        modulesReceived = true;
    }

    /// <summary>
    /// Abort releases the port immediately without the close wait.
    /// </summary>
    public void Abort()
    {
        controller.Stop();
        fullyClosed = true;
    }
}
