/*
 * SerialController decides, one command at a time, what to send next to a single serial device,
 * and keeps its own record of which effectors and relay peers the device has been told about.
 * Start clears any earlier run, queues the handshake and module requests (plus a time sync if
 * enabled), then starts the loop. GetNextCommand returns at most one executable per call and walks
 * fixed stages: priority intents, effector deregistration then registration, peer deregistration
 * then registration, position polling, curve writes, and finally passing queued relay writes down
 * to peers. Each stage keeps an in-progress intent field that it finishes, by both transmit and
 * receive, before starting another of its kind. Effectors and peers can be added or removed at any
 * time, because GetNextCommand compares the wanted sets against the on-device sets on every call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CalveVan {
    /// <summary>
    /// The central class for serial communication -- each SerialController encapsulates a serial connection
    ///  to a device. This device could be directly attached to an effector (such as with Dynamixels) or
    ///  could be a more complicated system with internal implementation of Ixdevia effectors and Bezier curves
    ///  (for example, ESP32 with firmware compatible with the IxdeviaESP32 driver library).
    ///  
    /// SerialController must be created, have some effectors registered with it, and then be Started.
    /// 
    /// Relay SerialControllers are allowed to be attached to primary controllers as 'peers'. These controllers
    ///  can not have any effectors registered to them directly, and instead, will send command data indirectly to
    ///  their hardware through their primary controller bridge connection.
    /// </summary>
    public class SerialController {
	
        #region fields

        /// <summary>
        /// Each in-progress field holds one multi-step intent for its stage of GetNextCommand;
        /// while set, that stage only returns commands from it, and it is cleared once both
        /// IsTxComplete and IsRxComplete are true. Start and HandleDeviceReset null all of them.
        /// </summary>
        private volatile ICommandIntent _deregisterEffectorIntentInProgress = null;
        private volatile ICommandIntent _registerEffectorIntentInProgress = null;
        private volatile ICommandIntent _pollPositionIntentInProgress = null;
        private volatile ICommandIntent _registerPeerRelayControllerIntentInProgress = null;
        private volatile ICommandIntent _deregisterPeerRelayControllerIntentInProgress = null;
        /// <summary>
        /// The peer whose deregistration intent is in flight; its relay peer id is cleared only
        /// after that intent completes, not when the intent is created.
        /// </summary>
        private volatile SerialController _deregisteringPeerRelayController = null;
        private volatile ICommandIntent _priorityCommandIntentInProgress = null;
        private volatile ICommandIntent _bridgePassDownToPeerIntentInProgress = null;
        /// <summary>
        /// Batch wrapper of curve commands from several effectors; kept only while the batch still
        /// has commands left to transmit or, for the non-Dynamixel case, replies to receive.
        /// </summary>
        private volatile CommandIntent_SyncronizedCurveCommandWrapper _curveSyncWriteIntentInProgress = null;
        /// <summary>
        /// Set by RestrictNewOutgoingCommands; while true, queued priority intents that do not
        /// allow transmission during the block are discarded and every non-priority stage is
        /// skipped. Only HandleDeviceReset clears it.
        /// </summary>
        private volatile bool _restrictNewOutgoingCommands = false;
        /// <summary>
        /// Same idea as the flag above, for a failed handshake version check, using
        /// AllowTransmissionDuringInvalidDriverVersionBlock; also cleared only by
        /// HandleDeviceReset.
        /// </summary>
        private volatile bool _restrictBadVersionOutgoingCommands = false;

        public readonly SerialControllerLoop _loop;
        private readonly SerialControllerConfiguration _configuration;
        /// <summary>
        /// The three fields below are set by Start and passed to every intent when it builds an
        /// executable command.
        /// </summary>
        private SerialControllerLoopConfiguration _loopConfig;
        private SerialCommunicationType _loopCommsType;
        private ICommandConfiguration _commandConfiguration;
        private ISerialControllerCallbacks callbacks;

        public string Port {
            // Falls back to an empty string when the loop reports no port.
            get { return _loop?.Port ?? string.Empty; }
        }
        public bool IsLive {
            get { return _loop.IsStarted; }
        }

        public bool IsPortOpen {
            get { return _loop.HasOpenBridge; }
        }

        public bool IsHandshake {
            get { return _loop.GetHasHandshakeSuccess(); }
        }

        public string Name {
            get { return _configuration.Name; }
        }

        public string VersionID {
            get { return _versionID; }
        }

        /// <summary>
        /// Set between BeginModifyCurveSet and EndModifyCurveSet; it pauses only the synchronized
        /// curve branch, not the per-effector branch.
        /// </summary>
        private bool curveSetModification = false;
        /// <summary>
        /// Blocks only the periodic sync started by HandleActiveLoopTick; EnqueTimeSyncRequest
        /// still queues one while paused.
        /// </summary>
        private bool timeSyncPaused = false;

        //used for faster iteration
        private readonly List<ISerialEffector> _effectors = new List<ISerialEffector>();
        /// <summary>
        /// The effectors the application wants on the device, keyed by configuration equality;
        /// AddEffector and RemoveEffector change it.
        /// </summary>
        private readonly HashSet<ISerialHardwareConfiguration> _hardwareEffectors = new HashSet<ISerialHardwareConfiguration>();
        /// <summary>
        /// The effectors GetNextCommand has already sent (or started sending) a register intent
        /// for; any difference from _hardwareEffectors drives register or deregister intents.
        /// </summary>
        private readonly HashSet<ISerialHardwareConfiguration> _effectorsOnDevice = new HashSet<ISerialHardwareConfiguration>();
        /// <summary>
        /// Relay peers this controller should bridge to; _childControllersOnDevice below is the set
        /// already sent a register intent, and the two are reconciled like the effector sets.
        /// </summary>
        private volatile List<SerialController> _peerControllers = new List<SerialController>();
        private volatile HashSet<SerialController> _childControllersOnDevice = new HashSet<SerialController>();

        /// <summary>
        /// FIFO of priority intents; an intent stays at the head until its transmit side is
        /// complete, so one in progress is also still queued.
        /// </summary>
        private readonly ConcurrentQueue<ICommandIntent> _priorityCommands = new ConcurrentQueue<ICommandIntent>();

        /// <summary>
        /// Commands handed back through RetryPeerPassThrough; they are re-sent before any new peer
        /// write is picked up.
        /// </summary>
        private readonly ConcurrentQueue<IExecutableCommand> passThroughToRetry = new ConcurrentQueue<IExecutableCommand>();

        /// <summary>
        /// Round-robin cursors, advanced before each scan; starting at -1 makes the first scan
        /// begin at index 0. With three effectors the start index goes 0, 1, 2, 0.
        /// </summary>
        private int _nextEffectorIndex = -1;
        private int _nextControllerIndex = -1;

        #endregion fields

        #region public methods

        /// <summary>
        /// to construct a new SerialController instance
        /// </summary>
        /// <param name="configuration">the configuration of the controller, including its name and type specific behaviour.</param>
        public SerialController(SerialControllerConfiguration configuration) {
            // The loop is created here with a reference back to this controller, but is not
            // started until Start.
            _loop = new SerialControllerLoop(this);
            _configuration = configuration;
        }

        /// <summary>
        /// Starts the SerialController on a background thread. Causes the controller to attempt
        /// to connect to the port specified in the args, perform a handshake to validate the 
        /// controller is a Ixdevia driver compatible device, and then begins processing commands.
        /// </summary>
        /// <param name="loopConfig">startup arguments for the controller loop, including port and bridge start arguments</param>
        /// <param name="commandConfiguration">configuration used when building commands</param>
        /// <param name="callbacks">callbacks notified by the controller</param>
        public void Start(SerialControllerLoopConfiguration loopConfig, ICommandConfiguration commandConfiguration, ISerialControllerCallbacks callbacks) {
            Utils.Log(
                $"Starting Hardware {loopConfig.serialCommunicationType} Controller '{_configuration.Name}' on port {loopConfig.portDisplayName}",
                 this,
                LogLevel.Info);

            // Reset comes first so effectors and peers from a previous run are treated as
            // unregistered and get registered again on the new connection.
            this.HandleDeviceReset();

            _loopCommsType = loopConfig.serialCommunicationType;
            _commandConfiguration = commandConfiguration;
            _loopConfig = loopConfig;
            this.callbacks = callbacks;

            this._deregisterEffectorIntentInProgress = null;
            this._registerEffectorIntentInProgress = null;
            this._pollPositionIntentInProgress = null;
            this._registerPeerRelayControllerIntentInProgress = null;
            this._deregisterPeerRelayControllerIntentInProgress = null;
            this._deregisteringPeerRelayController = null;
            this._priorityCommandIntentInProgress = null;
            this._bridgePassDownToPeerIntentInProgress = null;
            this._curveSyncWriteIntentInProgress = null;

            // Both queues are drained again here, after the reset, so nothing from an earlier run
            // or failure is resent.
            while (passThroughToRetry.TryDequeue(out _)) { }
            while (_priorityCommands.TryDequeue(out _)) { } //clear prio commands from a previous run or failure

            // The handshake goes in first; while it heads the queue and the port is still closed,
            // GetNextCommand returns null, so nothing else is sent before it.
            _priorityCommands.Enqueue(new CommandIntent_RequestHandshake(this, _loopConfig.BridgeStartArguments.VersionNumber, _loopConfig.BridgeStartArguments.APIVersion, callbacks));
            _priorityCommands.Enqueue(new CommandIntent_RequestModules(this, callbacks));

            // Queuing the sync directly and setting the pending flag keeps HandleActiveLoopTick
            // from adding a second one, and stamping the time restarts the interval.
            if (_configuration.TimeSyncInterval > 0) {
                _priorityCommands.Enqueue(new CommandIntent_SyncTime(this));
                pendingTimeSyncCommand = true;
                lastSyncTimeInMS = SerialTime.Now; //don't send the normal version too
            }
            // Zero lets the first position poll start as soon as SerialTime.Now exceeds the 33 ms
            // poll interval.
            lastPollPositionTimeInMS = 0;

            _nextEffectorIndex = -1;
            _nextControllerIndex = -1;
            // Cleared before the loop starts, otherwise GetNextCommand would return null forever
            // after an earlier Stop.
            stopping = false;

            // Started last so the loop never sees half-initialised configuration or queues.
            _loop.Start(loopConfig, callbacks);
        }

        /// <summary>
        /// Stops the SerialController, and the background thread looping it.
        /// </summary>
        public void Stop() {
            // Set before stopping the loop so any GetNextCommand call made during shutdown returns
            // null.
            stopping = true;
            Utils.Log($"Stopping SerialController '{_configuration.Name}'",
                this,
                LogLevel.Info);
            _loop.Stop();
            // Reset after the loop stops, so the next Start treats every effector and peer as new.
            this.HandleDeviceReset();
        }

        #region devicestate

        /// <summary>
        /// Forgets everything the device was told: with _effectorsOnDevice and
        /// _childControllersOnDevice emptied, every wanted effector and peer looks unregistered and
        /// GetNextCommand registers them again. Queues, in-progress intents, timers, cursors and
        /// restriction flags are reset as well.
        /// </summary>
        private void HandleDeviceReset() {
            _effectorsOnDevice.Clear();
            while (_priorityCommands.TryDequeue(out _)) { }
            // Each peer's relay peer id belonged to the old device session, so it is cleared.
            foreach (SerialController controller in _peerControllers) {
                controller.ClearActiveRelayPeerId();
            }
            _childControllersOnDevice.Clear();
            while (passThroughToRetry.TryDequeue(out _)) { }

            // Zeroed timers mean the next interval checks compare against 0.
            lastSyncTimeInMS = 0;
            lastPollPositionTimeInMS = 0;
            pendingTimeSyncCommand = false;

            this._deregisterEffectorIntentInProgress = null;
            this._registerEffectorIntentInProgress = null;
            this._pollPositionIntentInProgress = null;
            this._registerPeerRelayControllerIntentInProgress = null;
            this._deregisterPeerRelayControllerIntentInProgress = null;
            this._deregisteringPeerRelayController = null;
            this._priorityCommandIntentInProgress = null;
            this._bridgePassDownToPeerIntentInProgress = null;
            this._curveSyncWriteIntentInProgress = null;

            this._nextEffectorIndex = -1;
            this._nextControllerIndex = -1;

            // The restriction flags are cleared only here.
            _restrictNewOutgoingCommands = false;
            _restrictBadVersionOutgoingCommands = false;
        }

        #endregion devicestate

        /// <summary>
        /// Checks if the SerialController background thread is inactive while it still has an open bridge, and
        /// asserts if that is the case.
        /// </summary>
        public void SanityCheckState() {
            // Only checked when the loop is not started; a started loop passes whatever the bridge
            // state.
            if (!_loop.IsStarted) {
                Utils.AssertThat(
                    _loop.HasOpenBridge == false,
                    $"SerialController '{_configuration.Name}' failed state check. Has an open bridge with an inactive loop."
                    );
            }
        }

        #region effector management

        /// <summary>
        /// Rejects configurations the controller type cannot hold and duplicates (null plus an
        /// error log); otherwise records the configuration, builds the effector through the
        /// configuration, and returns it. Adding to _hardwareEffectors is what makes GetNextCommand
        /// send a register intent later.
        /// </summary>
        public ISerialEffector AddEffector(ISerialHardwareConfiguration configuration) {

            if (!_configuration.CouldRegisterHardware(configuration)) {
                Utils.Log("Attempting to register an incompatible effector for controller type", this, LogLevel.Error);
                return null;
            }

            // Duplicates are judged by HashSet equality of the configuration object, not by the
            // effector.
            if (_hardwareEffectors.Contains(configuration)) {
                Utils.Log("Attempting to register an already registered effector", this, LogLevel.Error);
                return null;
            }

            _hardwareEffectors.Add(configuration);

            ISerialEffector toAdd = configuration.CreateEffector(this);
            if (toAdd == null) {
                Utils.Log("Attempting to register an unknown effector type", this, LogLevel.Error);
                return null;
            }

            Utils.Log(
                $"Adding {toAdd.GetDescription()}",
                this,
                LogLevel.Info);
            // _effectors is the list scanned round-robin for curve writes and position polling.
            _effectors.Add(toAdd);

            return toAdd;
        }

        /// <summary>
        /// Removing the configuration from _hardwareEffectors while _effectorsOnDevice still holds
        /// it is what makes GetNextCommand send a deregister intent.
        /// </summary>
        public void RemoveEffector(ISerialEffector effector) {
            Utils.Log("Removing effector", this, LogLevel.Info);
            Utils.AssertThat(
                _effectors.Contains(effector),
                "Cannot remove an effector that isn't present");
            _effectors.Remove(effector);

            // The effector is stopped and invalidated here, before the device-side deregistration
            // is sent.
            effector.Stop();
            effector.Invalidate();
            _hardwareEffectors.Remove(effector.HardwareConfiguration);
        }

        /// <summary>
        /// Returns a copy, so callers can iterate while effectors are added or removed.
        /// </summary>
        public List<ISerialEffector> GetAllEffectors() {
            List<ISerialEffector> toReturn = new List<ISerialEffector>();
            toReturn.AddRange(_effectors);
            return toReturn;
        }

        #endregion effector management

        #region peer controller management

        /// <summary>
        /// A peer already in the list is ignored; a new one is registered by GetNextCommand, but
        /// only if this controller's configuration allows peers.
        /// </summary>
        public void RegisterPeerRelayController(SerialController controller) {
            if (!_peerControllers.Contains(controller)) {
                _peerControllers.Add(controller);
            }
        }

        /// <summary>
        /// Removing a peer that the device already knows makes GetNextCommand send a deregister
        /// intent for it.
        /// </summary>
        public void DeregisterPeerRelayController(SerialController controller) {
            if (_peerControllers.Contains(controller)) {
                _peerControllers.Remove(controller);
            }
        }

        /// <summary>
        /// Null until the configuration has an active relay peer id.
        /// </summary>
        public int? GetRelayIDAsPeer() {
            return _configuration.getActiveRelayPeerId();
        }

        public void ClearActiveRelayPeerId() {
            _configuration.clearActiveRelayPeerId();
        }

        #endregion peer controller management

        /// <summary>
        /// Removes any moves from the controller that are enabled and have PWM curves that can be cleared. Should clear 
        /// any curves from those effectors registered on the controller, even if they haven't loaded yet.
        ///
        /// This sends a clear all message to the firmware, but also, for each effector registered, it sets any cached
        /// or downloaded curve data on the effector to null. This instructs the effector to resend this when it next
        /// becomes enabled.
        /// </summary>
        public void ClearAllEffectorCurves() {
            Utils.Log("Clear all effector curves", this, LogLevel.Info);
            // The device-side clear is queued as a priority intent, while each effector's cached
            // curve data is cleared right away.
            _priorityCommands.Enqueue(new CommandIntent_ClearAllCurves());

            foreach (ISerialEffector effector in GetAllEffectors()) {
                effector.ClearAllCurves(false);
            }
        }

        /// <summary>
        /// Builds one stop command immediately from a fresh intent, bypassing the priority queue
        /// and all stages.
        /// </summary>
        public IExecutableCommand GetStopCommand() {
            return new CommandIntent_Stop().GetNextExecutableCommand(_loopCommsType, _commandConfiguration, SerialTime.Now);
        }


        public void AddPriorityCommand(ICommandIntent command) {
            // The same intent is not queued twice while still waiting; the check enumerates a
            // snapshot of the concurrent queue.
            if (!_priorityCommands.Contains(command))
            {
                _priorityCommands.Enqueue(command);
            }

        }

        public void PauseTimeSync() {
            timeSyncPaused = true;
        }

        public void ResumeTimeSync() {
            // Restamping the sync time means a full TimeSyncInterval passes before the next
            // periodic sync.
            lastSyncTimeInMS = SerialTime.Now;
            timeSyncPaused = false;
        }

        public void ClearIncomingBuffer() {
            if (_loop.HasOpenBridge) {
                _loop.ClearIncomingBuffer();
            }
        }

        public void SetHandshakeSuccess(bool success, string versionID) {
            if (_loop.HasOpenBridge) {
                _loop.SetHandshakeSuccess(success);
            }
            // The version id is stored even when no bridge is open, though the handshake flag is
            // only passed to an open loop.
            _versionID = versionID;
        }

        /// <summary>
        /// Queues a time sync only when syncing is enabled, none is pending, the controller is not
        /// stopping or paused, and more than the interval has passed. With an interval of 1000,
        /// last sync at 5000 and now 6001, 1001 &gt; 1000 and a sync is queued.
        /// </summary>
        public void HandleActiveLoopTick() {

            if (_configuration.TimeSyncInterval > 0 &&
                    !pendingTimeSyncCommand &&
                    !stopping &&
                    (SerialTime.Now - lastSyncTimeInMS) > _configuration.TimeSyncInterval &&
                    !timeSyncPaused) {
                EnqueTimeSyncRequest();
            }
        }

        /// <summary>
        /// The pending flag stays true until SetLastTimeSyncMS clears it, so at most one sync waits
        /// at a time.
        /// </summary>
        public void EnqueTimeSyncRequest() {
            if (_configuration.TimeSyncInterval <= 0) {
                return;
            }
            if (!pendingTimeSyncCommand) {
                AddPriorityCommand(new CommandIntent_SyncTime(this));
                pendingTimeSyncCommand = true;
            }
        }

        /// <summary>
        /// Returns the next command to transmit or null. Earlier stages take precedence: a stage
        /// with unfinished work returns its command and later stages wait for the next call.
        /// </summary>
        public IExecutableCommand GetNextCommand() {
            if (stopping) {
                return null;
            }

            long now = SerialTime.Now;

            //active priority commands go first, and continue control of the controll
            if (_priorityCommandIntentInProgress != null) {
                // A finished priority intent is dropped and the queue is checked; an unfinished
                // one keeps control of the controller.
                if (_priorityCommandIntentInProgress.IsTxComplete && _priorityCommandIntentInProgress.IsRxComplete) {
                    _priorityCommandIntentInProgress = null;

                } else {
                    return _priorityCommandIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                }
            }


            //next check the priority command queue and return next command priority command if one is waiting
            while (_priorityCommands.Count > 0) {
                ICommandIntent priorityCommand = null;
                if (_priorityCommands.TryPeek(out priorityCommand)) {
                    // Returning null here stops the whole call, so no effector or peer traffic
                    // goes out before the handshake.
                    if (priorityCommand is CommandIntent_RequestHandshake && !IsPortOpen) {
                        //requesting handshake before port is open
                        return null;
                    } else if (priorityCommand.IsTxComplete) {
                        //this one is done, remove it and check the next if any
                        ICommandIntent ignored = null;
                        _priorityCommands.TryDequeue(out ignored);

                    } else if (_restrictNewOutgoingCommands && !priorityCommand.AllowTransmissionDuringRestrictedOutgoingBlock) {
                        //device in disconnect mode, scratch this command
                        ICommandIntent ignored = null;
                        _priorityCommands.TryDequeue(out ignored);
                    } else if (_restrictBadVersionOutgoingCommands && !priorityCommand.AllowTransmissionDuringInvalidDriverVersionBlock) {
                        Utils.Log("Tossing priority command not allowed during bad version", this, LogLevel.Info);
                        ICommandIntent ignored = null;
                        _priorityCommands.TryDequeue(out ignored);
                    } else {
                        //found a command we should run, and it has commands to give us
                        IExecutableCommand nextFromPriorityQueue = priorityCommand.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                        // When the head intent has no command right now, null is returned without
                        // dequeuing, so it keeps the head and all later stages wait.
                        if (nextFromPriorityQueue != null) {
                            _priorityCommandIntentInProgress = priorityCommand;
                            return nextFromPriorityQueue;
                        }
                        return null;
                    }
                    continue;
                } else {
                    break;
                }
            }


            //don't send anything when reloading the firmware
            if ((_restrictNewOutgoingCommands || _restrictBadVersionOutgoingCommands)) {
                return null;
            }

            //deregister dropped effectors
            if (_deregisterEffectorIntentInProgress != null) {
                if (_deregisterEffectorIntentInProgress.IsTxComplete && _deregisterEffectorIntentInProgress.IsRxComplete) {
                    _deregisterEffectorIntentInProgress = null;
                } else {
                    return _deregisterEffectorIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                }
            }
            // Deregistration runs before registration, and each call starts at most one of them.
            ISerialHardwareConfiguration effectorToDeregister = null;
            // The scan runs whenever the two sets hold different members, even when their sizes
            // match.
            if (!_hardwareEffectors.SetEquals(_effectorsOnDevice)) {
                foreach (ISerialHardwareConfiguration hardware in _effectorsOnDevice) {
                    if (!_hardwareEffectors.Contains(hardware)) {
                        effectorToDeregister = hardware;
                        break;
                    }
                }
            }
            if (effectorToDeregister != null) {
                // The effector leaves the on-device set as soon as its intent is created, so the
                // next call will not pick it again.
                _effectorsOnDevice.Remove(effectorToDeregister);
                _deregisterEffectorIntentInProgress = effectorToDeregister.GetDeregisterCommandIntent();
                return _deregisterEffectorIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
            }

            //register new effectors
            if (_registerEffectorIntentInProgress != null) {
                if (_registerEffectorIntentInProgress.IsTxComplete && _registerEffectorIntentInProgress.IsRxComplete) {
                    _registerEffectorIntentInProgress = null;
                } else {
                    return _registerEffectorIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                }
            }
            ISerialHardwareConfiguration effectorToRegister = null;
            if (!_hardwareEffectors.SetEquals(_effectorsOnDevice)) {
                foreach (ISerialHardwareConfiguration hardware in _hardwareEffectors) {
                    if (!_effectorsOnDevice.Contains(hardware)) {
                        effectorToRegister = hardware;
                        break;
                    }
                }
            }
            if (effectorToRegister != null) {
                // Marked as on-device when the register intent is created, not when it completes,
                // so it is not registered twice.
                _effectorsOnDevice.Add(effectorToRegister);
                _registerEffectorIntentInProgress = effectorToRegister.GetRegisterCommandIntent();
                return _registerEffectorIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
            }


            //register/deregister any peer controllers with us, if we are a controller that supports it
            if (_configuration.CouldRegisterPeers()) {
                //deregister dropped peers
                if (_deregisterPeerRelayControllerIntentInProgress != null) {
                    if (_deregisterPeerRelayControllerIntentInProgress.IsTxComplete && _deregisterPeerRelayControllerIntentInProgress.IsRxComplete) {
                        _deregisterPeerRelayControllerIntentInProgress = null;
                        // The relay id is cleared only now, after the device acknowledged the
                        // deregistration.
                        if (_deregisteringPeerRelayController != null) {
                            _deregisteringPeerRelayController.ClearActiveRelayPeerId();
                            _deregisteringPeerRelayController = null;
                        }
                    } else {
                        return _deregisterPeerRelayControllerIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                    }
                }
                SerialController peerToDeregister = null;
                if (!_childControllersOnDevice.SetEquals(_peerControllers)) {
                    foreach (SerialController controller in _childControllersOnDevice) {
                        if (!_peerControllers.Contains(controller)) {
                            peerToDeregister = controller;
                            break;
                        }
                    }
                }
                if (peerToDeregister != null) {
                    _childControllersOnDevice.Remove(peerToDeregister);
                    int? ident = peerToDeregister.GetRelayIDAsPeer();
                    // A peer without a relay id is dropped from the on-device set without sending
                    // anything, and the call falls through to registration.
                    if (ident == null) {
                        //somehow trying to deregister a controller that was never fully registered
                        peerToDeregister = null;
                    } else {
                        _deregisterPeerRelayControllerIntentInProgress = new CommandIntent_DeregisterRelayController((int)ident);
                        _deregisteringPeerRelayController = peerToDeregister;
                        return _deregisterPeerRelayControllerIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                    }
                }

                //register new peers
                if (_registerPeerRelayControllerIntentInProgress != null) {
                    if (_registerPeerRelayControllerIntentInProgress.IsTxComplete && _registerPeerRelayControllerIntentInProgress.IsRxComplete) {
                        _registerPeerRelayControllerIntentInProgress = null;
                    } else {
                        return _registerPeerRelayControllerIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                    }
                }
                SerialController peerToRegister = null;
                if (!_childControllersOnDevice.SetEquals(_peerControllers)) {
                    foreach (SerialController controller in _peerControllers) {
                        if (!_childControllersOnDevice.Contains(controller)) {
                            peerToRegister = controller;
                            break;
                        }
                    }
                }
                if (peerToRegister != null) {
                    // Registration needs the peer's MAC from this configuration; a missing one
                    // throws SerialDeviceException out of GetNextCommand.
                    byte[] peerMac = _configuration.relayPeerMac(peerToRegister);
                    if (peerMac == null) {
                        throw new SerialDeviceException("Unable to register relay peer: missing peer MAC address.");
                    }
                    // Any stale relay id is cleared before the register intent goes out; the peer
                    // is counted as on-device from now on.
                    peerToRegister.ClearActiveRelayPeerId();
                    _childControllersOnDevice.Add(peerToRegister);
                    _registerPeerRelayControllerIntentInProgress = new CommandIntent_RegisterRelayController(this, peerToRegister, peerMac);
                    return _registerPeerRelayControllerIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                }
            }

            //check if we need to create any more position poll request commands
            if (_pollPositionIntentInProgress != null) {
                //finish in progress intent poll position commands
                if (_pollPositionIntentInProgress.IsTxComplete && _pollPositionIntentInProgress.IsRxComplete) {
                    _pollPositionIntentInProgress = null;
                } else {
                    return _pollPositionIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                }

            } else if (now > lastPollPositionTimeInMS + tempTimeBetweenPollPositionInMS) {
                //start a new enabled commands intent
                List<ISerialHardwareConfiguration> pollHardwareList = new List<ISerialHardwareConfiguration>();

                for (int i = 0; i < _effectors.Count; i++) {
                    // Only closed-loop effectors that ask to be polled are included in one shared
                    // poll intent.
                    if (_effectors[i] is IClosedLoopSerialEffector &&
                        (_effectors[i] as IClosedLoopSerialEffector).ShouldPollPosition()) {
                        pollHardwareList.Add(_effectors[i].HardwareConfiguration);
                    }
                }

                if (pollHardwareList.Count > 0) {
                    _pollPositionIntentInProgress = new CommandIntent_PollPosition(pollHardwareList);
                    lastPollPositionTimeInMS = now;
                    return _pollPositionIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                }

            }

            //check any in-progress curve command intents -- priority to finish setting a move currently being set
            if (_curveSyncWriteIntentInProgress != null) {
                //finish in progress intent enabled PWM commands
                if (_curveSyncWriteIntentInProgress.IsTxComplete && _curveSyncWriteIntentInProgress.IsRxComplete) {
                    _curveSyncWriteIntentInProgress = null;
                } else {
                    return _curveSyncWriteIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                }
            }


            //check if we need to de/enable any PWM or write curves or sounds
            if (_effectors.Count > 0) {

                // Without synchronized writes, the scan starts one effector later each call and
                // returns the first command found. With three effectors and cursor 0, it tries 1,
                // 2, 0.
                if (!_commandConfiguration.TrySyncronizeCurveWrites()) {
                    _nextEffectorIndex = (_nextEffectorIndex + 1) % _effectors.Count;
                    for (int j = 0; j < _effectors.Count; j++) {
                        int targetIdx = (_nextEffectorIndex + j) % _effectors.Count;

                        ICommandIntent curveIntent =
                            _effectors[targetIdx].GetCurveCommandIntent(_loopCommsType, _commandConfiguration, now);

                        if (curveIntent != null) {
                            IExecutableCommand ret =
                                curveIntent.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                            if (ret != null) {
                                return ret;
                            }
                        }
                    }
                }else if (!curveSetModification) {//if we are currently modifying the curve set, wait until we are done before sending curve commands
                    //first look through all the effectors to get any command to start a move if we are going to sync 
                    CommandIntent_SyncronizedCurveCommandWrapper syncIntentWrapperCommand = null;
                    ISyncronizableExecutableCommandBase syncExecutableWrapperCommand = null;
                    IExecutableCommand firstFoundExecutable = null;
                    int foundCommands = 0;
                    _nextEffectorIndex = (_nextEffectorIndex + 1) % _effectors.Count;
                    for (int j = 0; j < _effectors.Count; j++) {
                        //find the next effector to respond to this looping poll
                        int targetIdx = (_nextEffectorIndex + j) % _effectors.Count;

                        ICommandIntent curveIntent =
                            _effectors[targetIdx].GetCurveCommandIntent(_loopCommsType, _commandConfiguration, now);

                        if (curveIntent != null) {
                            // Bezier curve intents share the controller's SyncTimeWrapper, so one
                            // send time is tracked for the whole batch.
                            if (curveIntent is CommandIntent_SetBezierCurve) {
                                (curveIntent as CommandIntent_SetBezierCurve).SetSyncTimeWrappers(this.syncTimeWrapper);
                            }
                            IExecutableCommand ret =
                                curveIntent.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                            if (ret != null) { //found one!
                                // Each intent is drained fully, so one batch collects every
                                // pending curve command from every effector.
                                while (ret != null) {
                                    // Remembered for the non-Dynamixel case where only one command
                                    // is found and no wrapper is needed.
                                    if (firstFoundExecutable == null && _loopCommsType != SerialCommunicationType.Dynamixel) {
                                        firstFoundExecutable = ret;
                                    }
                                    // The wrapper pair is created on the first command found, with
                                    // the executable wrapper type chosen by the communication
                                    // type.
                                    if (syncIntentWrapperCommand == null || syncExecutableWrapperCommand == null) {
                                        syncIntentWrapperCommand = new CommandIntent_SyncronizedCurveCommandWrapper();
                                        if (_loopCommsType == SerialCommunicationType.Dynamixel) {
                                            syncExecutableWrapperCommand = new ExecutableCommand_DynamixelSyncWrapper("Multi DYNAMIXEL curves wrapper", syncIntentWrapperCommand);
                                        } else {
                                            syncExecutableWrapperCommand = new ExecutableCommand_CalveVanAPISyncWrapper("Multi Btngo curves wrapper", syncIntentWrapperCommand);
                                        }
                                        syncIntentWrapperCommand.syncWrapperCommand = syncExecutableWrapperCommand;
                                        if (_loopCommsType == SerialCommunicationType.Relay) {
                                            // Relay controllers mark the batch with the bridge
                                            // controller from the relay start arguments.
                                            syncExecutableWrapperCommand.FlagAsRelayPeer(this, ((_loopConfig.BridgeStartArguments as BridgeStartArguments_Relay).bridgeController));
                                        }
                                    }
                                    foundCommands++;
                                    syncExecutableWrapperCommand.AddCommand(ret);
                                    ret = curveIntent.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                                }
                            }


                        }
                    }
                    if (foundCommands > 0) {
                        // Dynamixel batches always go through the wrapper, even with one command;
                        // the batch is kept in progress only while transmission is unfinished.
                        if (_loopCommsType == SerialCommunicationType.Dynamixel) {
                            syncTimeWrapper.FinalizeSend();
                            //DYNAMIXEL - we send individually, but set the time of get set in the commands
                            IExecutableCommand ret = syncIntentWrapperCommand.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                            if (syncIntentWrapperCommand.IsTxComplete == false) {
                                _curveSyncWriteIntentInProgress = syncIntentWrapperCommand;
                            }
                            return ret;
                        } else if (syncExecutableWrapperCommand != null && syncIntentWrapperCommand != null) {
                            // For other types, two or more commands use the wrapper; a single
                            // command is returned on its own and the wrapper is discarded.
                            if (foundCommands > 1) {
                                //Only use the wrapper if there are multiple commands
                                syncTimeWrapper.FinalizeSend();
                                //Ixdevia Serial API
                                IExecutableCommand ret = syncIntentWrapperCommand.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                                if (syncIntentWrapperCommand.IsTxComplete == false || syncIntentWrapperCommand.IsRxComplete == false) {
                                    _curveSyncWriteIntentInProgress = syncIntentWrapperCommand;
                                }
                                return ret;
                            } else if (firstFoundExecutable != null) {
                                //If only one command, just return it directly.
                                return firstFoundExecutable;
                            }

                        }
                    }
                }
            }

            // Relay pass-downs come last and also run one at a time.
            if (_bridgePassDownToPeerIntentInProgress != null) {
                if (_bridgePassDownToPeerIntentInProgress.IsTxComplete && _bridgePassDownToPeerIntentInProgress.IsRxComplete) {
                    _bridgePassDownToPeerIntentInProgress = null;
                } else {
                    return _bridgePassDownToPeerIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                }
            }
            if (_configuration.CouldRegisterPeers()) {
                //before we look at our peer queue for relay sends, we need to check if anything didn't get passed through and retry first
                IExecutableCommand passThroughFail = null;
                // A failed pass-through is retried before any new peer write is taken.
                if (passThroughToRetry.TryDequeue(out passThroughFail)) {
                    // The peer id comes from the command's own peer; with no active id it falls
                    // back to 0.
                    CommandIntent_PassCommandToPeer passThrough = new CommandIntent_PassCommandToPeer(passThroughFail.PassThroughPeer._configuration.getActiveRelayPeerId().GetValueOrDefault(), passThroughFail);
                    this._bridgePassDownToPeerIntentInProgress = passThrough;
                    // The originating intent is linked to the bridge pass-through intent.
                    passThroughFail.OriginatingIntent.AssociateBridgePassThroughToPeerIntent(passThrough);
                    return _bridgePassDownToPeerIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                }

                // Peers take turns like effectors; peers without an active relay id are skipped.
                if (_childControllersOnDevice.Count > 0 && _peerControllers.Count > 0) {
                    _nextControllerIndex = (_nextControllerIndex + 1) % _peerControllers.Count;
                    for (int j = 0; j < _peerControllers.Count; j++) {
                        //find the next controller to respond to this looping poll
                        int targetIdx = (_nextControllerIndex + j) % _peerControllers.Count;
                        SerialController controller = _peerControllers[targetIdx];

                        if (controller._configuration.getActiveRelayPeerId() != null) {
                            IExecutableCommand cmd = controller.GetNextQueuedRelayWrite();
                            //check if the peer controller has anything actively needing to be written to downstream
                            if (cmd != null) {
                                CommandIntent_PassCommandToPeer passThrough = new CommandIntent_PassCommandToPeer(controller._configuration.getActiveRelayPeerId().GetValueOrDefault(), cmd);
                                this._bridgePassDownToPeerIntentInProgress = passThrough;
                                cmd.OriginatingIntent.AssociateBridgePassThroughToPeerIntent(passThrough);
                                return _bridgePassDownToPeerIntentInProgress.GetNextExecutableCommand(_loopCommsType, _commandConfiguration, now);
                            }
                        }
                    }
                }
            }

            // Null means nothing needs sending on this call.
            return null;
        }

        //used for relay primary forwawrding thru sub-ixdevias to pikcup non-timeout curve byes
        public IExecutableCommand GetNextQueuedRelayWrite() {
            if (_loop.HasOpenBridge) {
                return _loop.GetNextQueuedRelayWrite();
            } else {
                return null;
            }
        }

        public void BeginModifyCurveSet() {
            curveSetModification = true;
        }

        public void EndModifyCurveSet() {
            curveSetModification = false;
        }


        public long GetLastTimeSyncMS() {
            return lastSyncTimeInMS;
        }

        /// <summary>
        /// Recording a completed sync clears the pending flag, which lets HandleActiveLoopTick
        /// queue the next one.
        /// </summary>
        public void SetLastTimeSyncMS(long val) {
            lastSyncTimeInMS = val;
            pendingTimeSyncCommand = false;
        }


        /// <summary>
        /// Relay responses are handed to the loop only while a bridge is open, and are dropped
        /// otherwise.
        /// </summary>
        public void HandleResponseFromRelay(string response) {
            if (_loop.HasOpenBridge) {
                _loop.EnqueRelayResponse(response);
            }
        }

        /// <summary>
        /// Linear search of peers by relay id; peers without an id never match, and null is
        /// returned when none match.
        /// </summary>
        public SerialController GetChildControllerForIdentifier(int ident) {
            foreach (SerialController controller in _peerControllers) {
                int? cIdent = controller.GetRelayIDAsPeer();
                if (cIdent != null && (int)cIdent == ident) {
                    return controller;
                }
            }
            return null;
        }

        /// <summary>
        /// Stays set until HandleDeviceReset runs, through Start or Stop.
        /// </summary>
        public void RestrictNewOutgoingCommands() {
            _restrictNewOutgoingCommands = true;
        }

        public void RestrictHandshakeBadVersionNewOutgoingCommands() {
            _restrictBadVersionOutgoingCommands = true;
        }


        #endregion public methods

        #region any thread

        /// <summary>
        /// Only enqueues onto a concurrent queue, so it can be called from any thread;
        /// GetNextCommand picks it up later.
        /// </summary>
        public void RetryPeerPassThrough(IExecutableCommand executableCommand) {
            passThroughToRetry.Enqueue(executableCommand);
        }
        #endregion any thread


        #region private methods

        private string _versionID = string.Empty;

        /// <summary>
        /// Minimum gap between starting position poll intents.
        /// </summary>
        private long tempTimeBetweenPollPositionInMS = 33;

        private long lastSyncTimeInMS = 0;
        /// <summary>
        /// One wrapper per controller, shared by all Bezier curve intents in synchronized batches.
        /// </summary>
        private SyncTimeWrapper syncTimeWrapper = new SyncTimeWrapper();

        long lastPollPositionTimeInMS = 0;

        bool pendingTimeSyncCommand = false;

        bool stopping = false;

        /// <summary>
        /// Rate-limits synchronized curve batches: send times are cached by MarkCurveTime and only
        /// become the last transmit time when FinalizeSend runs for a batch.
        /// </summary>
        public class SyncTimeWrapper {
            private long lastTxTime = 0;
            private long cachedSendTime = 0;

            public bool ReadyForNext(int hz, long now) {
                // Integer division, so hz must be positive: 30 Hz gives 1000 / 30 = 33 ms, and now
                // - lastTxTime must reach 33.
                return now - lastTxTime >= (1000 / hz);
            }

            /// <summary>
            /// Only caches the time; lastTxTime is unchanged until FinalizeSend.
            /// </summary>
            public void MarkCurveTime(long sendTime) {
                cachedSendTime = sendTime;
            }

            public void FinalizeSend() { //call after a full batch set is collected and sent
                // Zero means nothing was marked since the last finalize, so the previous transmit
                // time is kept.
                if (cachedSendTime != 0) {
                    lastTxTime = cachedSendTime;
                    cachedSendTime = 0;
                }
            }
        }

        #endregion private methods

    }

}
