/*
 * Runs one controller's device connection on its own background thread. Start stores the
 * configuration and callbacks and spawns the thread, which opens a bridge of the configured kind
 * and then repeats transmit, read and tick steps until Stop sets the terminate flag or an
 * exception ends the run. The loop keeps at most one pending command, a PendingExecutalbeCommand
 * whose send time, retry count and tx flag are changed by both Transmit and CheckResponse.
 * Incoming responses are routed by prefix before the pending command's intent sees them. On exit
 * the thread's finally block sends a stop command when appropriate, closes or keeps the bridge,
 * resets per-run state and reports the stop through the callbacks.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace CalveVan
{
    public class SerialControllerLoop
    {
        /// <summary>
        /// Prefix of a response that a relay device forwards up for one of this controller's
        /// children. CheckResponse splits it on commas into prefix, child id and payload.
        /// </summary>
        public static readonly string RELAY_PASSUP = "uR";
        public static readonly string BOOT_MESSAGE = "BOOT";
        /// <summary>
        /// These prefixes are compared with StartsWith against string responses in CheckResponse.
        /// </summary>
        private static readonly string HASH_FAILED = "HASH_FAIL";
        private static readonly string TIME_OUT = "TIMEOUT";
        private static readonly string ERROR = "err";
        private static readonly string REQUEST = "req";

        /// <summary>
        /// Matched only in PassResponseToCallbacks, for responses that no intent consumed.
        /// </summary>
        private static readonly string SYNC_DONE = "sycMDone";
        private static readonly string LOST_PEER = "LOST_PEER";

        /// <summary>
        /// Set in OpenThread and nulled by the thread's own finally, so IsStarted turns false once
        /// a run has finished.
        /// </summary>
        private Thread _loopThread;
        private readonly SerialController _controller;

        private ISerialBridge _bridge;
        /// <summary>
        /// Holds a networked bridge across runs after a device reboot. OpenSerialBridge takes it
        /// and clears this field on the next start.
        /// </summary>
        private ISerialBridge _rebootedNetworkBridge;
        /// <summary>
        /// The one command waiting to be resent or answered. While it is non-null, no new command
        /// is taken from the controller.
        /// </summary>
        private PendingExecutalbeCommand _pendingExecutableCommand;
        /// <summary>
        /// Set through SetHandshakeSuccess. It gates the active loop tick and the stop command on
        /// exit. It also decides whether a send exception becomes an undeliverable command or a
        /// handshake timeout.
        /// </summary>
        private bool _handshakeSuccess = false;
        private SerialControllerLoopConfiguration _loopConfig;
        private ISerialControllerCallbacks _callbacks;
        /// <summary>
        /// Written by Stop from other threads and read by the loop thread, hence volatile. It is
        /// reset to false in the finally so the next Start begins a fresh run.
        /// </summary>
        private volatile bool _terminateLoopThread;
        /// <summary>
        /// Set when a BOOT message arrives after a successful handshake. It suppresses the stop
        /// command on exit and keeps a networked bridge for the next run.
        /// </summary>
        private volatile bool _rebootInProgress;
        /// <summary>
        /// True from Start until the thread's finally completes, so a second Start during teardown
        /// only logs an error.
        /// </summary>
        private volatile bool _loopRunInProgress;
        /// <summary>
        /// SerialTime.Now in milliseconds when DTR was raised to retry a handshake, or null when no
        /// DTR attempt is active. Transmit lowers DTR again once more than DtrHandshakeTime has
        /// passed without success.
        /// </summary>
        private long? dtrHandshakeAttemptStartTime = null;
        private const int DtrHandshakeTime = 2000;
        private const int BridgeCloseTimeout = 1500;

        /// <summary>
        /// Non-null only while OpenSerialBridge builds a bridge, so Port can report the configured
        /// name before _bridge exists.
        /// </summary>
        private string _openingPortName;

        public string Port
        {
            get
            {
                if (_openingPortName != null)
                {
                    return _openingPortName;
                }
                // Empty when there is no bridge and no open in progress.
                return _bridge?.PortName ?? string.Empty;
            }
        }

        public bool IsStarted
        {
            get { return (_loopThread == null) ? false : _loopThread.IsAlive; }
        }

        public bool HasOpenBridge
        {
            get { return _bridge != null && _bridge.IsOpen; }
        }

        public SerialControllerLoop(SerialController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Callbacks and configuration are stored before the thread is spawned because the thread
        /// reads both. These are also the callbacks that later receive OnControllerStopped.
        /// </summary>
        public void Start(SerialControllerLoopConfiguration loopConfiguration, ISerialControllerCallbacks callbacks)
        {
            // The previous thread's finally has not run yet. Starting now would let two threads
            // share _bridge and the pending command.
            if (_loopRunInProgress)
            {
                Utils.Log("Cannot start Serial Controller " + _controller.Name + " Loop on port " + loopConfiguration.portDisplayName + "; previous loop run is still cleaning up.", _controller, LogLevel.Error);
                return;
            }

            _callbacks = callbacks;
            _loopConfig = loopConfiguration;
            _loopRunInProgress = true;

            Utils.Log("Starting Serial Controller " + _controller.Name + " Loop on port " + loopConfiguration.portDisplayName, _controller, LogLevel.Info);

            OpenThread();
        }

        /**
         * Starts a few things in a background thread, including:
         * - Serial Port IO
         * - Connection Management (Try connecting, reset on loss)
         * - Executing Outgoing Commands and Reading Responses (Buffer drain)
         */
        private void OpenThread()
        {
            // Cleared for every new run so that a reboot seen in the previous run does not
            // suppress this run's stop command.
            _rebootInProgress = false;
            _loopThread = new Thread((s) =>
            {
                // Utils.Log calls without an explicit context read this value, so logs from this
                // thread are tagged with the controller.
                LoggerContext.CurrentControllerContext = _controller;
                try
                {
                    CheckForInterrupt();

                    OpenSerialBridge();

                    // Stop may have been called while the bridge was opening, in which case the
                    // loop is skipped.
                    if (!_terminateLoopThread)
                    {
                        ReadWriteLoop(_callbacks);
                    }
                }
                catch (Exception e)
                {
                    // Both branches pass true to OnError; only the log text and level differ.
                    if (e is ThreadInterruptedException)
                    {
                        Utils.Log("Intentional Loop thread interrupt", LogLevel.Info);
                        _callbacks.OnError(_controller, e, true);
                    }
                    else
                    {
                        Utils.Log(e.GetType().Name + " in SerialControllerLoop: " + e.Message + " trace: " + e.StackTrace, LogLevel.Error);
                        _callbacks.OnError(_controller, e, true);
                    }
                }
                finally
                {
                    try
                    {
                        // The stop command goes only to a device that completed the handshake and
                        // did not just report a reboot. A failed send is logged and teardown
                        // continues.
                        if (_handshakeSuccess && !_rebootInProgress)
                        {
                            _bridge?.SendStopCommand(_controller.GetStopCommand());
                        }
                    }
                    catch (Exception e)
                    {
                        Utils.Log("unable to send stop: " + e, LogLevel.Info);
                    }

                    // Clears the DTR attempt timer and lowers DTR on a real serial port, so the
                    // next run starts with DTR off.
                    dtrHandshakeAttemptStartTime = null;

                    if (_bridge as RealSerialBridge != null)
                    {
                        (_bridge as RealSerialBridge).SetDTR(false);
                    }
                    // Closing may hang on some ports, so teardown proceeds after the timeout
                    // rather than blocking the controller. A rebooted network device has already
                    // connected again, so its bridge and that connection are kept for the next run.
                    if (_rebootInProgress && _bridge is NetworkedSerialBridge)
                    {
                        _rebootedNetworkBridge = _bridge;
                    }
                    else
                    {
                        CloseBridgeWithTimeout(_bridge);
                    }
                    // All per-run state is reset before OnControllerStopped runs. A callback that
                    // calls Start again therefore finds _loopRunInProgress false and no bridge.
                    _bridge = null;

                    _handshakeSuccess = false;
                    _loopThread = null;

                    _pendingExecutableCommand = null;
                    _terminateLoopThread = false;
                    _loopRunInProgress = false;

                    _callbacks.OnControllerStopped(_controller, _loopConfig.portDisplayName);
                }
            });
            _loopThread.Start();
        }

        /// <summary>
        /// Runs ClosePort on a separate background thread and waits at most BridgeCloseTimeout ms.
        /// A hung close leaves that thread running, but because it is a background thread it does
        /// not keep the process alive.
        /// </summary>
        private void CloseBridgeWithTimeout(ISerialBridge bridgeToClose)
        {
            if (bridgeToClose == null)
            {
                return;
            }

            Thread closeThread = new Thread((s) =>
            {
                LoggerContext.CurrentControllerContext = _controller;
                try
                {
                    // Exceptions from closing are only logged as warnings, so teardown always
                    // continues.
                    bridgeToClose.ClosePort();
                }
                catch (Exception e)
                {
                    Utils.Log("Exception while closing serial bridge: " + e, LogLevel.Warning);
                }
            })
            {
                IsBackground = true
            };
            closeThread.Start();

            if (!closeThread.Join(BridgeCloseTimeout))
            {
                Utils.Log($"Bridge close did not complete within {BridgeCloseTimeout} ms; continuing controller teardown.", LogLevel.Warning);
            }
        }

        /// <summary>
        /// Builds _bridge from the configured communication type. When Config.SerialMode is
        /// JUST_LOG, every type gets a JustLogSerialBridge instead.
        /// </summary>
        private void OpenSerialBridge()
        {
            // An open bridge is only logged, not reused; a new bridge is created below, but for
            // the one kept from a network device's reboot.
            if (_bridge != null && _bridge.IsOpen)
            {
                Utils.Log("Existing Bridge is already open on port " + _loopConfig.portDisplayName + ".", LogLevel.Info);
            }

            Utils.Log("Opening Bridge on port " + _loopConfig.portDisplayName, LogLevel.Info);
            _openingPortName = _loopConfig.portDisplayName;

            // The bridge kept from a network device's reboot serves a start on its port; any other
            // start closes it.
            ISerialBridge rebootedBridge = _rebootedNetworkBridge;
            _rebootedNetworkBridge = null;
            // Example: a kept bridge on port A is reused only when this run is NetworkedSockets on
            // port A. A Serial run, or a networked run on port B, closes it first.
            if (rebootedBridge != null && (_loopConfig.serialCommunicationType != SerialCommunicationType.NetworkedSockets || rebootedBridge.PortName != _loopConfig.portDisplayName))
            {
                CloseBridgeWithTimeout(rebootedBridge);
                rebootedBridge = null;
            }

            if (Config.SerialMode == SerialMode.JUST_LOG)
            {
                _bridge = new JustLogSerialBridge();
            }
            else
            {
                switch (_loopConfig.serialCommunicationType)
                {
                    case SerialCommunicationType.Serial:
                        _bridge = new RealSerialBridge(_loopConfig.BridgeStartArguments as BridgeStartArguments_Serial, _controller.Name);
                        break;
                    case SerialCommunicationType.NetworkedSockets:
                        _bridge = rebootedBridge ?? new NetworkedSerialBridge(_loopConfig.BridgeStartArguments as BridgeStartArguments_Networked, _controller.Name);
                        break;
                    case SerialCommunicationType.Dynamixel:
                        _bridge = new DynamixelBridge(_loopConfig.BridgeStartArguments as BridgeStartArguments_Dynamixel, _controller.Name);
                        break;
                    case SerialCommunicationType.Relay:
                        _bridge = new RelayBridge(_loopConfig.BridgeStartArguments as BridgeStartArguments_Relay, _callbacks);
                        break;
                    // An unknown type still gets a bridge so the loop can run; the problem is only
                    // logged.
                    default:
                        Utils.Log("Unknown Desired Bridge Type", LogLevel.Error);
                        _bridge = new JustLogSerialBridge();
                        break;
                }
            }
            // Cleared once construction is done, so Port falls back to _bridge.PortName from here
            // on.
            _openingPortName = null;

            Utils.Log("Opened Bridge on port " + _loopConfig.portDisplayName, LogLevel.Info);
        }

        /// <summary>
        /// Thread.Sleep is a point where a pending Thread.Interrupt raises
        /// ThreadInterruptedException, which OpenThread's catch logs as an intentional interrupt.
        /// Only plain serial ports take this sleep.
        /// </summary>
        private void CheckForInterrupt()
        {
            if (_loopConfig.serialCommunicationType == SerialCommunicationType.Serial)
            {
                //  Windows serial port apparently does not implement Thread.Interrupt correctly
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Only sets a flag. The loop thread sees it at the top of its next pass, so Stop returns
        /// before teardown, and OnControllerStopped signals completion.
        /// </summary>
        public void Stop()
        {
            Utils.Log("SerialControllerLoop.Stop()", LogLevel.Info);
            _terminateLoopThread = true;
        }

        /// <summary>
        /// Each pass makes at most one send or resend and one Read call, then ticks the controller
        /// once the handshake has succeeded. An exception from any step ends the loop and reaches
        /// OpenThread's catch.
        /// </summary>
        private void ReadWriteLoop(ISerialControllerCallbacks callbacks)
        {
            while (!_terminateLoopThread)
            {
                CheckForInterrupt();
                Transmit(callbacks);
                CheckResponse(callbacks);
                if (_handshakeSuccess)
                {
                    _controller.HandleActiveLoopTick();
                }
            }
        }

        internal void SetHandshakeSuccess(bool success)
        {
            _handshakeSuccess = success;
            // Example: DTR raised at 10000 and success at 11500 gives 1500, which is within 2000.
            // The attempt timer is cleared, so Transmit will not lower DTR.
            if (dtrHandshakeAttemptStartTime != null && (SerialTime.Now - dtrHandshakeAttemptStartTime) <= DtrHandshakeTime)
            {
                Utils.Log("Handshake success after enabling DTR", LogLevel.Info);
                dtrHandshakeAttemptStartTime = null;
            }
        }

        public bool GetHasHandshakeSuccess()
        {
            return _handshakeSuccess;
        }

        internal void ClearIncomingBuffer()
        {
            // Requires a bridge; _bridge is null before OpenSerialBridge runs and after teardown.
            _bridge.ClearIncomingBuffer();
        }

        /// <summary>
        /// Advances the pending command, or takes a new command when none is pending. An expired
        /// DTR attempt is undone first. Then a failed or expired command is dropped, retried or
        /// turned into an exception, an acknowledged one is checked for completion, and an
        /// unacknowledged one is resent.
        /// </summary>
        private void Transmit(ISerialControllerCallbacks callbacks)
        {
            if (dtrHandshakeAttemptStartTime != null)
            {
                long? timeSinceDtrset = SerialTime.Now - dtrHandshakeAttemptStartTime;
                // Example: DTR raised at 5000. At 7001 the difference of 2001 exceeds 2000 and DTR
                // is lowered; at 7000 it is kept.
                if ((timeSinceDtrset > DtrHandshakeTime) && (_bridge is RealSerialBridge))
                {
                    (_bridge as RealSerialBridge).SetDTR(false);
                    Utils.Log("Disabling DTR, no response", LogLevel.Info);
                    dtrHandshakeAttemptStartTime = null;
                }
            }
            if (_pendingExecutableCommand != null)
            {
                // A failed or expired relay-peer command on a non-relay bridge is dropped with a
                // warning instead of ending the loop.
                if (_pendingExecutableCommand.IsTxFailed || _pendingExecutableCommand.IsExpired)
                {
                    if (_pendingExecutableCommand.executableCommand.IsRelayPeer && !(_bridge is RelayBridge))
                    {
                        Utils.Log("Tossing failed bridge pass through command: " + _pendingExecutableCommand.executableCommand.Dump + " on pending. Intent " + _pendingExecutableCommand.executableCommand.OriginatingIntent.GetType().ToString()
                            + "Reason: " + (_pendingExecutableCommand.IsTxFailed ? "TX Fail" : "Expired"), LogLevel.Warning);
                        _pendingExecutableCommand = null;
                        return;
                    }
                }

                // Retries are used up. Both branches clear the slot and then throw, which ends the
                // run through OpenThread's catch.
                if (_pendingExecutableCommand.IsTxFailed)
                {
                    if (_pendingExecutableCommand.executableCommand.OriginatingIntent is CommandIntent_RequestHandshake)
                    {
                        PendingExecutalbeCommand e = _pendingExecutableCommand;
                        _pendingExecutableCommand = null;
                        Utils.Log($"Handshake Failed after {e.retryCount} retries", LogLevel.Error);
                        throw new HandshakeTimeoutException();
                    }
                    else
                    {
                        PendingExecutalbeCommand e = _pendingExecutableCommand;
                        _pendingExecutableCommand = null;
                        Utils.Log($"Command failed tx after {e.retryCount} retries", LogLevel.Error);
                        throw new CommandUndeliverableException(e.executableCommand, $"Command failed hash checks after {e.retryCount} retries");
                    }
                }
                else if (_pendingExecutableCommand.IsExpired)
                {
                    // An expired handshake is not fatal here. Its clock and retry count restart so
                    // it is resent on later passes, and only IsTxFailed ends it.
                    if (_pendingExecutableCommand.executableCommand.OriginatingIntent is CommandIntent_RequestHandshake)
                    {
                        if (_pendingExecutableCommand.executableCommand.IsRelayPeer)
                        {
                            // A relay-peer handshake is resent at once through its pass-through
                            // bridge, with its clock and retry count reset.
                            _pendingExecutableCommand.executableCommand.PassThroughBridge.RetryPeerPassThrough(_pendingExecutableCommand.executableCommand);
                            _pendingExecutableCommand.sendTime = SerialTime.Now;
                            _pendingExecutableCommand.txSuccess = false;
                            _pendingExecutableCommand.retryCount = 0;
                            return;
                        }
                        else
                        {
                            _pendingExecutableCommand.txSuccess = false;
                            _pendingExecutableCommand.retryCount = 0;
                            _pendingExecutableCommand.sendTime = SerialTime.Now;
                            // txCount starts at 1 and grows with each resend, so this branch runs
                            // only when the first transmission expired unanswered. Example: with
                            // the 2000 ms handshake timeout, sent at 0 and still unanswered after
                            // 2000, OnHandshakeTimeout is called and DTR is raised on a real
                            // serial port.
                            if (_pendingExecutableCommand.txCount == 1)
                            {
                                callbacks.OnHandshakeTimeout(_controller);

                                if (_bridge is RealSerialBridge)
                                {
                                    Utils.Log("Check for handshake with DTR enabled", LogLevel.Info);
                                    (_bridge as RealSerialBridge).SetDTR(true);
                                    dtrHandshakeAttemptStartTime = SerialTime.Now;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any command other than a handshake that outlives its response timeout
                        // throws CommandUndeliverableException.
                        PendingExecutalbeCommand e = _pendingExecutableCommand;
                        _pendingExecutableCommand = null;
                        Utils.Log($"Command {e.executableCommand.Dump} timed out response sent at {e.sendTime} send time with now: {SerialTime.Now}", LogLevel.Error);
                        throw new CommandUndeliverableException(e.executableCommand, $"Command {e.executableCommand.Dump} timed out response sent at {e.sendTime} send time with now: {SerialTime.Now}");
                    }
                }
                else if (_pendingExecutableCommand.txSuccess)
                {
                    // An acknowledged command stays pending until its intent reports the full
                    // response as received. Pass-through commands are judged by their pass-through
                    // intent.
                    ICommandIntent intentToCheckComplete = null;
                    if (_pendingExecutableCommand.executableCommand.PassThroughIntent != null)
                    {
                        if (_bridge is RelayBridge)
                        {
                            // if we are a relay bridge, this is the responsibility of the peer bridge
                            return;
                        }
                        intentToCheckComplete = _pendingExecutableCommand.executableCommand.PassThroughIntent;
                    }
                    else
                    {
                        intentToCheckComplete = _pendingExecutableCommand.executableCommand.OriginatingIntent;
                    }
                    if (!intentToCheckComplete.ExecutableCommandIsRXComplete(_pendingExecutableCommand.executableCommand))
                    {
                        return;
                    }
                    // Complete: the slot is freed so the next pass fetches a new command.
                    _pendingExecutableCommand = null;
                }
                else
                {
                    // This is where / how we do a retry
                    _pendingExecutableCommand.retryCount++;
                    // retryCount counts resends since the last reset and drives IsTxFailed.
                    // txCount counts every transmission and is never reset.
                    _pendingExecutableCommand.txCount++;
                    try
                    {
                        // A successful resend is treated like a fresh send, but sendTime is not
                        // refreshed. The response timeout therefore still runs from the earlier
                        // send time.
                        if (_bridge.SendCommand(_pendingExecutableCommand.executableCommand))
                        {
                            Utils.Log("Retry Success!", LogLevel.Info);
                            ICommandIntent intentToCheckComplete = null;
                            if (_pendingExecutableCommand.executableCommand.PassThroughIntent != null)
                            {
                                if (_bridge is RelayBridge)
                                {
                                    // if we are a relay bridge, this is the responsibility of the peer bridge
                                    return;
                                }
                                intentToCheckComplete = _pendingExecutableCommand.executableCommand.PassThroughIntent;
                            }
                            else
                            {
                                intentToCheckComplete = _pendingExecutableCommand.executableCommand.OriginatingIntent;
                            }
                            if (intentToCheckComplete.ExecutableCommandIsRXComplete(_pendingExecutableCommand.executableCommand))
                            {
                                _pendingExecutableCommand = null;
                            }
                            else
                            {
                                _pendingExecutableCommand.txSuccess = true;
                            }
                        }
                        else
                        {
                            // This is ok we just need to retry again until we see the time out
                            // unless DTR blocks the first few retries
                            Utils.Log("Retry Failed... Retry again.", LogLevel.Info);
                        }
                    }
                    catch (TimeoutException)
                    {
                        // A send timeout during a retry ends the run, whatever the handshake
                        // state.
                        Utils.Log("Attempting to send Command timed out " + _pendingExecutableCommand.executableCommand.Dump, LogLevel.Error);
                        throw new CommandUndeliverableException(_pendingExecutableCommand.executableCommand, "Attempting to send Command timed out" + _pendingExecutableCommand.executableCommand.Dump);
                    }
                }
            }
            else
            {
                // A new command is taken only when nothing is pending and the bridge is not
                // blocked. A command that is complete as soon as it is sent is never stored.
                if (_bridge.Blocked)
                {
                    return; // No reason to grab a command, we won't be able to send it.
                }
                IExecutableCommand commandToSend = _controller.GetNextCommand();
                if (commandToSend == null)
                {
                    return;
                }
                try
                {
                    if (_bridge.SendCommand(commandToSend))
                    {
                        if (!commandToSend.OriginatingIntent.ExecutableCommandIsRXComplete(commandToSend))
                        {
                            // The response timeout comes from the loop configuration, except for
                            // handshake requests, which PendingExecutalbeCommand overrides.
                            _pendingExecutableCommand = new PendingExecutalbeCommand(commandToSend, SerialTime.Now, _loopConfig.responseTimeoutMS);
                            _pendingExecutableCommand.txSuccess = true;
                        }
                    }
                    else
                    {
                        // This is not an error in the context of this method transmit packets
                        // our start sending packets, it is up to the parent method to fail if
                        // they timeout or cannot connent. We will send it again next loop
                        // until we see the timeout elapsed, where it will be used to count retries.
                        // Not handling this can cause out of memory errors as it will busy loop
                        _pendingExecutableCommand = new PendingExecutalbeCommand(commandToSend, SerialTime.Now, _loopConfig.responseTimeoutMS);
                        _pendingExecutableCommand.txSuccess = false;
                    }
                }
                catch (Exception e)
                {
                    // Before the handshake succeeds, any send exception is reported as a handshake
                    // timeout rather than an undeliverable command.
                    if (_handshakeSuccess)
                    {
                        Utils.Log("Exeception sending command: " + e, LogLevel.Error);
                        throw new CommandUndeliverableException(commandToSend, "Exception while attempting to send Command");
                    }
                    else
                    {
                        Utils.Log("Exception sending handshake request command: " + e, LogLevel.Error);
                        throw new HandshakeTimeoutException();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one response and routes it: control prefixes first, then relay pass-up for
        /// children, then the pending command's intent, and last the sync-done check for anything
        /// not consumed. Non-string responses skip the prefix checks.
        /// </summary>
        private void CheckResponse(ISerialControllerCallbacks callbacks)
        {
            var response = _bridge.Read();

            // An empty string is treated the same as no response.
            if (response == null || (response is string && (string)response == string.Empty))
            {
                return;
            }

            if (response is string)
            {
                string s = response as string;

                if (s.StartsWith(REQUEST))
                {
                    // special case, requests need to be responded to even if we do not have a pending request
                    Utils.Log("REQUEST: Recieved incoming request: " + response + " from driver: " + _controller.Name, LogLevel.Info);
                    callbacks.OnIncomingRequest(_controller, response as string);
                    return;
                }

                // Device errors pass false as OnError's third argument, unlike the loop's own
                // failures, and leave the pending command untouched.
                if (s.StartsWith(ERROR))
                {
                    SerialDeviceException sde = new SerialDeviceException(response as string);
                    Utils.Log("Recieved serial error " + sde + " with msg: " + response, LogLevel.Error);
                    callbacks.OnError(_controller, sde, false);
                    return;
                }

                if (s.StartsWith(BOOT_MESSAGE))
                {
                    // Stop Command will be disrupted by opening the serial port, no point in sending it!
                    // ( seems to only happen on Unity Dyn device )
                    if (_handshakeSuccess)
                    {
                        Utils.Log("Recieved Device Reset Message: " + response, LogLevel.Warning);
                        _rebootInProgress = true;
                        callbacks.OnReboot(_controller);
                        return;
                    }
                    else if (_pendingExecutableCommand != null && _pendingExecutableCommand.executableCommand.OriginatingIntent is CommandIntent_RequestHandshake)
                    {
                        // Too many handshake bytes over the wire, just try again!
                        _pendingExecutableCommand.txSuccess = false;
                        _pendingExecutableCommand.retryCount = 0;
                    }
                }
                else if (s.StartsWith(LOST_PEER))
                {
                    Utils.Log("LOST PEER: Recieved notification of lost peer: " + response, LogLevel.Info);
                    callbacks.OnLostPeer(_controller, response as string);
                    return;
                }
            }

            // Relay-type loops skip pass-up. Example: "uR,3,pos,10" splits into four parts, and
            // child 3 receives "pos,10", the parts after the id rejoined with commas.
            if (response is string && _loopConfig.serialCommunicationType != SerialCommunicationType.Relay && (response as string).StartsWith(RELAY_PASSUP))
            {
                string[] splitResponse = (response as string).Split(new char[] { ',' });
                // Fewer than three parts leaves no payload to forward, so the response is logged
                // and dropped.
                if (splitResponse.Length < 3)
                {
                    Utils.Log(response.ToString(), LogLevel.Incoming);
                    Utils.Log("Unable to pass through UR relay command to peer, too few params: " + splitResponse.Length, LogLevel.Error);
                    return;
                }

                if (int.TryParse(splitResponse[1], out int child))
                {
                    // An id that parses but has no matching child, or an id that is not an
                    // integer, is logged with the raw response and dropped.
                    SerialController child_controller = _controller.GetChildControllerForIdentifier(child);
                    if (child_controller != null)
                    {
                        Utils.Log(new LogMessage(response.ToString(), SerialTime.Now, _controller, LogLevel.RelayIncoming) { peerController = child_controller });
                        string passCommand = string.Join(",", splitResponse.Skip(2));
                        child_controller.HandleResponseFromRelay(passCommand);
                        return;
                    }

                    Utils.Log(response.ToString(), LogLevel.Incoming);
                    Utils.Log("Unable to pass through UR relay command to peer, cannot find child for ID " + child, LogLevel.Error);
                    return;
                }
                Utils.Log(response.ToString(), LogLevel.Incoming);
                Utils.Log("Unable to pass through UR relay command to peer, bad ID: " + splitResponse[1], LogLevel.Error);
                return;
            }

            if (_pendingExecutableCommand != null)
            {
                long elapsedTime = SerialTime.Now - _pendingExecutableCommand.sendTime;
                // Round-trip time is measured from the pending command's sendTime.
                string text = $"Response: \"{response.ToString()}\" (round trip time: {elapsedTime}" + "ms)";

                if (_bridge is RelayBridge)
                {
                    Utils.Log(new LogMessage(text, SerialTime.Now, _controller, LogLevel.RelayIncoming) { bridgeController = (_bridge as RelayBridge).bridgeController });
                }
                else
                {
                    Utils.Log(text, LogLevel.Incoming);
                }

                // Example with MaxRetries 3: three HASH_FAIL replies, each followed by a resend,
                // bring retryCount to 3. The next Transmit then throws, unless the command expired
                // first.
                if (response is string && (response as string).StartsWith(HASH_FAILED))
                {
                    Utils.Log("Recieved hash failed", LogLevel.Info);
                    _pendingExecutableCommand.txSuccess = false;
                    return;
                }

                if (response is string && (response as string).StartsWith(TIME_OUT))
                {
                    Utils.Log("Recieved time out", LogLevel.Info);
                    _pendingExecutableCommand.txSuccess = false;
                    return;
                }

                CommandIntent_PassCommandToPeer passIntent = _pendingExecutableCommand.executableCommand.PassThroughIntent;

                bool intentHandled = false;
                if (passIntent != null)
                {
                    intentHandled = passIntent.HandleResponse(response, callbacks);
                }
                else
                {
                    intentHandled = _pendingExecutableCommand.executableCommand.OriginatingIntent.HandleResponse(response, callbacks);
                }

                if (!intentHandled)
                {
                    // Some command intents can pass response up the chain, to callbacks, but a routed/pass through one cannot
                    if (response is string stringResponse)
                    {
                        PassResponseToCallbacks(stringResponse, callbacks);
                    }
                }
                else if (((passIntent != null) ? passIntent : _pendingExecutableCommand.executableCommand.OriginatingIntent).ExecutableCommandIsRXComplete(_pendingExecutableCommand.executableCommand))
                {
                    _pendingExecutableCommand = null;
                }
            }
            else
            {
                // With nothing pending, a string response is still offered to the sync-done check.
                Utils.Log("Unhandled: \"" + response.ToString() + "\"", LogLevel.Incoming);
                if (response is string)
                {
                    PassResponseToCallbacks(response as string, callbacks);
                }
                else
                {
                    Utils.Log("Cannot pass unhandled non-string to callbacks", LogLevel.Warning);
                }
            }
        }

        private void PassResponseToCallbacks(string response, ISerialControllerCallbacks callbacks)
        {
            // A bare prefix with no comma logs but reports nothing. Example: "sycMDone,arm"
            // reports "arm" as split[1].
            if (response.StartsWith(SYNC_DONE))
            {
                Utils.Log("Auto Sync Complete Recieved", LogLevel.Info);
                string[] split = response.Split(new char[] { ',' });
                if (split.Length > 1)
                {
                    callbacks.OnEffectorSyncComplete(_controller, split[1]);
                }
            }
        }

        /// <summary>
        /// Relay loops expose their bridge's outgoing queue and accept responses through
        /// EnqueRelayResponse. On any other bridge type these calls do nothing, and this one
        /// returns null.
        /// </summary>
        public IExecutableCommand GetNextQueuedRelayWrite()
        {
            if (_bridge is RelayBridge relayBridge)
            {
                return relayBridge.GetNextWrite();
            }
            return null;
        }

        public void EnqueRelayResponse(string response)
        {
            if (_bridge is RelayBridge relayBridge)
            {
                relayBridge.EnqueResponse(response);
            }
        }
    }

    /// <summary>
    /// Tracks one in-flight command. IsExpired compares SerialTime.Now with sendTime plus
    /// responseTimeout, and IsTxFailed compares retryCount with MaxRetries.
    /// </summary>
    internal class PendingExecutalbeCommand
    {
        public IExecutableCommand executableCommand;
        public long sendTime;
        public int retryCount;
        public int responseTimeout;

        /// <summary>
        /// Retry limit for ordinary commands; handshake requests raise it in the constructor.
        /// </summary>
        private int MaxRetries = 3;
        /// <summary>
        /// True once the bridge accepted the send. False means Transmit resends on its next pass.
        /// </summary>
        public bool txSuccess;

        /// <summary>
        /// Starts at 1 for the first send. Transmit uses txCount == 1 to spot a handshake whose
        /// first transmission timed out.
        /// </summary>
        public int txCount = 1;

        public PendingExecutalbeCommand(IExecutableCommand executableCommand, long sendTime, int responseTimeout)
        {
            this.executableCommand = executableCommand;
            this.sendTime = sendTime;
            this.responseTimeout = responseTimeout;
            this.retryCount = 0;
            // Handshake requests ignore the configured timeout and use 2000 ms with up to 5
            // retries. Example: sent at 1000, IsExpired becomes true after 3000.
            if (executableCommand.OriginatingIntent is CommandIntent_RequestHandshake)
            {
                this.responseTimeout = 2000;
                this.MaxRetries = 5;
            }
        }

        public bool IsTxFailed
        {
            get { return retryCount >= MaxRetries; }
        }

        public bool IsExpired
        {
            get { return (SerialTime.Now > (sendTime + responseTimeout)); }
        }
    }
}
