/*
 * Stands in for a port on a peer that is reached through another controller's link. SendCommand
 * only tags, logs and queues commands. The bridge controller's thread drains that queue with
 * GetNextWrite and pushes the peer's replies into EnqueResponse, which Read then takes with a 1 ms
 * wait. The constructor tries the optional secondary port before registering the peer, and
 * ClosePort undoes both. After closing, queued writes are dropped and new replies are ignored. The
 * secondary port is polled only when Read is called.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading;

namespace CalveVan
{
    /// <summary>
    /// Bridge of a relay peer: it has no port of its own. While open, the peer is registered with
    /// the bridge controller, which asks its board for the peer's relay id. Commands are queued for
    /// the bridge controller, which takes them with GetNextWrite and passes them down to the peer;
    /// the peer's replies come back through EnqueResponse. Optionally a secondary serial port to
    /// the peer is opened, whose output is logged.
    /// </summary>
    public class RelayBridge : ISerialBridge
    {
        private const int IdleWaitMS = 1;

        private readonly SerialController peerController;
        private readonly ISerialControllerCallbacks callbacks;
        /// <summary>
        /// Filled on the sender's thread and drained on the bridge controller's loop thread.
        /// </summary>
        private readonly ConcurrentQueue<IExecutableCommand> writes = new ConcurrentQueue<IExecutableCommand>();
        private readonly BlockingCollection<string> responses = new BlockingCollection<string>();
        private readonly CalveVanWireFormat.LineReader secondaryLines = new CalveVanWireFormat.LineReader();
        private SerialPort secondaryPort;
        private string secondaryPortName;
        /// <summary>
        /// Read across threads: SendCommand and EnqueResponse check it, and ClosePort sets it.
        /// </summary>
        private volatile bool closed;

        public SerialController bridgeController { get; }

        public RelayBridge(BridgeStartArguments_Relay startArguments, ISerialControllerCallbacks callbacks)
        {
            if (startArguments == null || startArguments.bridgeController == null || startArguments.peerController == null)
            {
                throw new ArgumentException("Relay bridge needs a bridge and a peer controller");
            }
            bridgeController = startArguments.bridgeController;
            peerController = startArguments.peerController;
            this.callbacks = callbacks;
            OpenSecondaryPort(startArguments);
            // Registration comes last. A failure of the secondary port is reported but does not
            // stop the bridge from being set up.
            bridgeController.RegisterPeerRelayController(peerController);
        }

        public string PortName => "Relay to " + bridgeController.Name;

        /// <summary>
        /// Open only while not closed and while the bridge controller's own port is open.
        /// </summary>
        public bool IsOpen => !closed && bridgeController.IsPortOpen;

        /// <summary>
        /// The bridge controller only passes commands down for peers it has given a relay id, so
        /// until then nothing is sent.
        /// </summary>
        public bool Blocked => peerController.GetRelayIDAsPeer() == null || !bridgeController.IsHandshake;

        public void ClearIncomingBuffer()
        {
            while (responses.TryTake(out _)) { }
        }

        public object Read()
        {
            // The secondary port is polled here, so its output is logged only as often as Read is
            // called.
            PumpSecondaryPort();
            if (responses.TryTake(out string response, IdleWaitMS))
            {
                return response;
            }
            return null;
        }

        public bool SendCommand(IExecutableCommand command)
        {
            if (command == null || closed)
            {
                return false;
            }
            command.FlagAsRelayPeer(peerController, bridgeController);
            Utils.Log(new LogMessage(command.Dump, SerialTime.Now, peerController, LogLevel.RelayOutgoing) { bridgeController = bridgeController });
            writes.Enqueue(command);
            // True means queued, not delivered. SendCommand does not check Blocked, so a command
            // sent while blocked waits in the queue.
            return true;
        }

        public bool SendStopCommand(IExecutableCommand command)
        {
            return SendCommand(command);
        }

        /// <summary>
        /// Called from the bridge controller's loop thread.
        /// </summary>
        public IExecutableCommand GetNextWrite()
        {
            return writes.TryDequeue(out IExecutableCommand command) ? command : null;
        }

        /// <summary>
        /// Called from the bridge controller's loop thread with the payload of a relay pass-up.
        /// </summary>
        public void EnqueResponse(string response)
        {
            if (!closed && !string.IsNullOrEmpty(response))
            {
                // Trailing CR and LF are removed, so "ok\r\n" becomes "ok". Empty replies, and any
                // reply after closing, are dropped.
                responses.Add(response.TrimEnd('\r', '\n'));
            }
        }

        private void OpenSecondaryPort(BridgeStartArguments_Relay startArguments)
        {
            string portName = startArguments.secondarySerialPort;
            int baudRate = startArguments.secondarySerialBuadRate;
            // A port name in the arguments wins. The callbacks are asked only when none is set,
            // and a missing baud-rate callback leaves 0.
            if (string.IsNullOrEmpty(portName) && startArguments.GetSecondarySerialPortName != null)
            {
                portName = startArguments.GetSecondarySerialPortName();
                baudRate = startArguments.GetSecondarySerialBaudRate != null ? startArguments.GetSecondarySerialBaudRate() : 0;
            }
            if (string.IsNullOrEmpty(portName))
            {
                return;
            }
            secondaryPortName = portName;
            try
            {
                // A baud rate of zero or less falls back to 115200.
                secondaryPort = new SerialPort(portName, baudRate > 0 ? baudRate : 115200) { ReadTimeout = 50, WriteTimeout = 500 };
                secondaryPort.Open();
                Utils.Log("Opened secondary serial port " + portName, peerController, LogLevel.Info);
                callbacks?.OnSecondarySerialSuccessfulyOpened(peerController, portName);
            }
            catch (Exception e)
            {
                Utils.Log("Unable to open secondary serial port " + portName + ": " + e.Message, peerController, LogLevel.Error);
                secondaryPort?.Dispose();
                secondaryPort = null;
                callbacks?.OnSecondarySerialOpenError(peerController, portName, e);
            }
        }

        private void PumpSecondaryPort()
        {
            if (secondaryPort == null)
            {
                return;
            }
            try
            {
                if (secondaryPort.BytesToRead > 0)
                {
                    // ReadExisting is called only when bytes are waiting. Finished lines are then
                    // taken from the reader until Next returns null.
                    secondaryLines.Append(secondaryPort.ReadExisting());
                }
                string line;
                while ((line = secondaryLines.Next()) != null)
                {
                    Utils.Log(new LogMessage(line, SerialTime.Now, peerController, LogLevel.SecondaryIncoming));
                }
            }
            catch (Exception e)
            {
                Utils.Log("Secondary serial port " + secondaryPortName + " failed: " + e.Message, peerController, LogLevel.Error);
                // Any failure closes the secondary port for good, while the relay itself keeps
                // working.
                CloseSecondaryPort();
                callbacks?.OnSecondarySerialReadWriteError(peerController, secondaryPortName, e);
            }
        }

        private void CloseSecondaryPort()
        {
            if (secondaryPort == null)
            {
                return;
            }
            try
            {
                if (secondaryPort.IsOpen)
                {
                    secondaryPort.Close();
                }
            }
            finally
            {
                // Disposing and clearing happen in finally, so even a Close that throws leaves no
                // port behind.
                secondaryPort.Dispose();
                secondaryPort = null;
            }
        }

        public void ClosePort()
        {
            closed = true;
            bridgeController.DeregisterPeerRelayController(peerController);
            // This is checked first because CloseSecondaryPort clears the field, and the closed
            // callback should fire only when a port had been opened.
            bool hadSecondary = secondaryPort != null;
            CloseSecondaryPort();
            if (hadSecondary)
            {
                callbacks?.OnSecondarySerialClosed(peerController, secondaryPortName);
            }
            // Pending writes are dropped. Replies already queued stay until ClearIncomingBuffer.
            while (writes.TryDequeue(out _)) { }
        }
    }
}
