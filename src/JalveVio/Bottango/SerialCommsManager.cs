/*
 * Keeps the project's drivers, each a SerialController from the SerialCoordinator, with one
 * SerialControllerMetaData per driver in controllerMetaData. While master live is on, a coroutine
 * runs every searchInterval seconds: it tries to open each stopped driver and checks that each
 * Connected one is still reachable. Opening picks a USB port, network port or relay bridge by
 * communication type. It refuses the open with a status on a collision, a port still closing or a
 * port held by the UID search helper, and otherwise starts the driver with configurations built
 * from its metadata. Status changes here go through UpdateStatus, which stores the status and
 * sends a UI event, and Update pumps the callback handler and search helper every frame.
 */
namespace JalveVio.Bottango
{
    using CalveVan;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using JalveVio.Bottango.Articulation;
    using JalveVio.Bottango.UI;
    using JalveVio.Core;
    using JalveVio.Core.Events;
    using UnityEngine;

    /// <summary>
    /// Implements IEventResponder so it receives the events it registers for in Awake; HandleEvent
    /// reacts only to a new project being loaded.
    /// </summary>
    public class SerialCommsManager : MonoBehaviour, IEventResponder
    {
        /// <summary>
        /// Adapter handed to SerialLibrary.Setup so that both log overloads of the library are
        /// forwarded unchanged to the callbacks object given at construction.
        /// </summary>
        public class UnityLogger : ILogger
        {
            private ISerialControllerCallbacks callbacks;

            public void log(string msg, long timeMs, SerialController context, LogLevel logLevel)
            {
                this.callbacks.OnLog(msg, timeMs, context, logLevel);
            }

            public void log(LogMessage message)
            {
                this.callbacks.OnLog(message);
            }

            public UnityLogger(ISerialControllerCallbacks callbacks)
            {
                this.callbacks = callbacks;
            }
        }

        /// <summary>
        /// Sent as VersionNumber and APIVersion in the serial, networked and relay start arguments
        /// and passed to the UID search helper; the Dynamixel start arguments built below do not
        /// carry them.
        /// </summary>
        public const string DRIVER_VERSION = "0.8.0d1";
        public const int DRIVER_API = 9;

        /// <summary>
        /// Cached instance; filled lazily by the Instance getter rather than in Awake.
        /// </summary>
        private static SerialCommsManager _instance;

        /// <summary>
        /// Shared by every driver: it is passed to each controller.Start call and is also the
        /// target of the library logger set up in Awake.
        /// </summary>
        private SerialCallbacksHandler callbacksHandler;

        private SerialCoordinator serialCoordinator;

        /// <summary>
        /// Seconds between search passes; the coroutine waits before its first pass, so with 0.5
        /// nothing is attempted until half a second after going live.
        /// </summary>
        [SerializeField]
        private float searchInterval = 0.5f;

        /// <summary>
        /// Handle from SetLive(true); it is stopped by Clear and by SetLive(false).
        /// </summary>
        Coroutine searchCoroutine;

        /// <summary>
        /// Drivers and port names that are still shutting down; open attempts refuse any port
        /// listed here with PortStillClosing until HandleControllerFullyStopped clears the entry.
        /// </summary>
        private SerialCommsStoppingPorts commsStoppingPorts = new SerialCommsStoppingPorts();

        /// <summary>
        /// Created on demand when a driver needs a UID, first-available or named-board search, and
        /// disposed and set back to null once nothing waits and CanDispose allows it.
        /// </summary>
        private SerialUIDSearchHelper uIDSearchHelper;

        /// <summary>
        /// Master live flag; the search coroutine only runs while it is true, and
        /// OpenOrUpdateStatusOnSerialController reports MasterNotLive when it is false.
        /// </summary>
        public bool live { get; private set; }

        /// <summary>
        /// Its keys are expected to match the coordinator's drivers one to one: most lookups below
        /// index it directly, so a driver the coordinator lists without an entry here throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<SerialController, SerialControllerMetaData> controllerMetaData;

        /// <summary>
        /// Drivers whose port can only be found by the UID search helper; the search loop passes
        /// the whole list to BeginSearchControllers on each pass while it is non-empty.
        /// </summary>
        public List<SerialController> controllersWaitingForSearcher = new List<SerialController>();

        /// <summary>
        /// Returns the cached manager, or the first one found in the scene when the cache is null;
        /// it stays null if no manager exists.
        /// </summary>
        public static SerialCommsManager Instance
        {
            get
            {
                if (SerialCommsManager._instance == null)
                {
                    SerialCommsManager._instance = FindObjectOfType<SerialCommsManager>();
                }
                return SerialCommsManager._instance;
            }
        }

        /// <summary>
        /// Builds the callback handler and coordinator only if they are still null, sets up the
        /// serial library in real mode with a logger that feeds that handler, and registers for
        /// events.
        /// </summary>
        private void Awake()
        {
            if (callbacksHandler == null)
            {
                callbacksHandler = new SerialCallbacksHandler();
            }
            SerialLibrary.Setup(new UnityLogger(callbacksHandler), SerialMode.REAL);
            if (serialCoordinator == null)
            {
                serialCoordinator = new SerialCoordinator();
            }
            Utils.Log("Comms Manager Alive", LogLevel.Info);
            JalveVio.Core.Events.EventsManager.Instance.RegisterResponder(this, true);
        }

        /// <summary>
        /// Returns the manager to an empty, not-live state: it stops the search loop and every
        /// driver, removes them from the coordinator, and drops all metadata, queued searches and
        /// the search helper.
        /// </summary>
        public void Clear()
        {
            // Raised here and lowered again by InitAsNew or InitAsRestore, so the handler's
            // supressErrors flag stays set from a clear until the next init.
            callbacksHandler.supressErrors = true;
            // Stopping the loop first keeps the next pass from trying to reopen drivers that are
            // about to be removed.
            if (searchCoroutine != null)
            {
                StopCoroutine(searchCoroutine);
                searchCoroutine = null;
            }
            Utils.Log("Comms Manager Cleared", LogLevel.Info);
            // Stopping before removal records each live driver's port in commsStoppingPorts, so a
            // later open waits for that port to finish closing.
            StopAll();
            foreach (SerialController controller in GetAllControllers())
            {
                serialCoordinator.RemoveController(controller);
            }
            // Replaced only after the loop above, because StopController and UpdateStatus look up
            // each driver's metadata in this dictionary.
            controllerMetaData = new Dictionary<SerialController, SerialControllerMetaData>();
            // Set directly, so unlike SetLive(false) no UIEvent_MasterLiveStateChanged is sent
            // here.
            live = false;
            callbacksHandler.Reset();
            if (uIDSearchHelper != null)
            {
                uIDSearchHelper.Dispose();
                uIDSearchHelper = null;
            }
            controllersWaitingForSearcher = new List<SerialController>();
        }

        /// <summary>
        /// Stops every driver when the component is destroyed; the coroutine ends with the object,
        /// so it is not stopped by hand here.
        /// </summary>
        private void OnDestroy()
        {
            Utils.Log("Comms Manager Destroyed", LogLevel.Info);
            StopAll();
        }

        /// <summary>
        /// Stops each driver the coordinator lists and disposes the search helper; with no
        /// coordinator yet it does nothing at all, the helper included.
        /// </summary>
        private void StopAll()
        {
            Utils.Log("Stop all controllers", LogLevel.Info);
            if (serialCoordinator != null)
            {
                foreach (SerialController controller in serialCoordinator.GetControllers())
                {
                    StopController(controller);
                }
                if (uIDSearchHelper != null)
                {
                    uIDSearchHelper.Dispose();
                    uIDSearchHelper = null;
                }
            }
        }

        /// <summary>
        /// Called from HandleEvent on a new project load; it starts a fresh dictionary with one
        /// driver named "Default Driver", which becomes index 0 and so the default controller, and
        /// then goes live.
        /// </summary>
        public void InitAsNew()
        {
            Utils.Log("Comms Manager initialized as new", LogLevel.Info);
            callbacksHandler.supressErrors = false;
            controllerMetaData = new Dictionary<SerialController, SerialControllerMetaData>();
            CreateController("Default Driver");
            // SetLive only acts on a change of state, so forcing false here guarantees that
            // SetLive(true) starts the search coroutine.
            live = false;
            SetLive(true);
        }

        /// <summary>
        /// Rebuilds drivers from saved metadata after a Clear, keeping their saved order, so the
        /// first entry becomes the default controller, and then sets master live from the project
        /// defaults.
        /// </summary>
        public void InitAsRestore(List<SerialControllerMetaData> metaDatas)
        {
            Clear();
            callbacksHandler.supressErrors = false;
            Utils.Log("Comms Manager restored", LogLevel.Info);
            // Clear already leaves live false; with liveOnLaunch false the SetLive call below sees
            // no change and does nothing.
            live = false;
            foreach (SerialControllerMetaData metaData in metaDatas)
            {
                SerialController controller = serialCoordinator.CreateController(metaData.GenerateConfiguration());
                controllerMetaData.Add(controller, metaData);
                // A driver saved as not live on launch has autoreconnect disabled, so the search
                // loop reports it as ControllerNotLive instead of opening it.
                if (!metaData.LiveOnLaunch)
                {
                    metaData.DisableAutoreconnect();
                }
                EventsManager.Instance.SendEvent(new UIEvent_ControllerCreated(controller, metaData));
            }
            SetLive(ProjectDefaults.Instance.defaults.liveOnLaunch);
        }

        /// <summary>
        /// Creates a driver from fresh metadata with the given name, tracks it and announces it to
        /// the UI; controllerMetaData must already exist, which InitAsNew, InitAsRestore or Clear
        /// ensure.
        /// </summary>
        public SerialController CreateController(string name)
        {
            SerialControllerMetaData serialControllerMetaData = new SerialControllerMetaData(name);
            SerialController serialController = serialCoordinator.CreateController(serialControllerMetaData.GenerateConfiguration());
            controllerMetaData.Add(serialController, serialControllerMetaData);
            Utils.Log("Create controller with name: " + name, serialController, LogLevel.Info);
            EventsManager.Instance.SendEvent(new UIEvent_ControllerCreated(serialController, serialControllerMetaData));
            return serialController;
        }

        /// <summary>
        /// Puts an existing driver and its metadata back at a given position in the coordinator's
        /// order; position matters because index 0 is the default controller.
        /// </summary>
        public void RestoreController(SerialController controller, SerialControllerMetaData metaData, int index)
        {
            serialCoordinator.InsertController(index, controller);
            controllerMetaData.Add(controller, metaData);
            Utils.Log("Restore controller with name: " + metaData.Name, controller, LogLevel.Info);
            EventsManager.Instance.SendEvent(new UIEvent_ControllerCreated(controller, metaData));
        }

        /// <summary>
        /// Stops and untracks a driver and returns the effectors it held, which are moved to other
        /// drivers only when reregisterEffectors is true and which the list leaves empty otherwise.
        /// </summary>
        public List<IHardwareEffector> DeleteController(SerialController controller, bool reregisterEffectors, bool sendEvent)
        {
            SerialControllerMetaData serialControllerMetaData = this.GetMetaDataForController(controller);
            Utils.Log("Delete controller with name: " + serialControllerMetaData.Name, controller, LogLevel.Info);
            this.StopController(controller);
            // A relay bridge's peers cannot work without it, so each peer is stopped and loses its
            // active relay peer id and its link to this bridge's metadata.
            if (serialControllerMetaData.IsRelayBridge())
            {
                foreach (CalveVan.SerialController peer in serialControllerMetaData.GetPeerControllers())
                {
                    this.StopController(peer);
                    SerialControllerMetaData peerMetaData = this.GetMetaDataForController(peer);
                    if(peerMetaData.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData)
                    {
                        peerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.ClearActiveRelayPeerId();
                        (peerMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata = null;
                    } 
                }
            }

            // The effectors are copied into a new list first, so the loop below does not walk the
            // metadata's own collection while deregistering.
            List<IHardwareEffector> effectors = new List<IHardwareEffector>();
            if (reregisterEffectors)
            {
                effectors.AddRange(controllerMetaData[controller].Effectors);
                foreach (IHardwareEffector hardwareEffector in effectors)
                {
                    hardwareEffector.DeregisterWithSerialController();
                    // The driver being deleted is passed as controllerToIgnore so it is not chosen
                    // again; with createOrConvertIfNone false this can return null, which is
                    // logged as an orphan and then still passed to RegisterWithSerialController.
                    SerialController defaultControllerForHardwareEffector = this.GetDefaultControllerForHardwareEffector(hardwareEffector, false, controller);
                    if (defaultControllerForHardwareEffector == null)
                    {
                        Debug.LogError("Deleting controller created an orphan effector.");
                    }
                    hardwareEffector.RegisterWithSerialController(defaultControllerForHardwareEffector);
                }
            }
            // Removal happens after the effectors are moved, because the loop above still reads
            // this driver's metadata.
            serialCoordinator.RemoveController(controller);
            controllerMetaData.Remove(controller);

            if (controllersWaitingForSearcher != null && controllersWaitingForSearcher.Contains(controller)){
                controllersWaitingForSearcher.Remove(controller);
            }

            if (sendEvent)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ControllerDestroyed(controller));
            }
            return effectors;
        }

        /// <summary>
        /// Index 0 of the coordinator's order is the default driver; with no drivers the list
        /// indexer throws.
        /// </summary>
        public SerialController GetDefaultController()
        {
            List<SerialController> controllers = serialCoordinator.GetControllers();
            return controllers[0];
        }

        /// <summary>
        /// Scans drivers in order and returns the first whose metadata accepts the effector and
        /// that is not controllerToIgnore; without a match it either converts or creates a driver,
        /// or returns null.
        /// </summary>
        public SerialController GetDefaultControllerForHardwareEffector(IHardwareEffector effector, bool createOrConvertIfNone, SerialController controllerToIgnore = null)
        {
            List<SerialController> controllers = GetAllControllers();
            for (int i = 0; i < controllers.Count; i++)
            {
                if (!controllerMetaData[controllers[i]].CanRegisterEffector(effector))
                {
                    continue;
                }

                if(controllerToIgnore == null || controllers[i] != controllerToIgnore)
                {
                    return controllers[i];
                } 
            }
            // With no accepting driver, an empty default driver is converted in place; otherwise a
            // new "New Driver" is created. Dynamixel effectors get the Dynamixel type and all
            // others get Serial.
            if (createOrConvertIfNone)
            {
                // Converting is only done when the default driver holds no effectors, so existing
                // assignments are never moved by this call.
                if (controllerMetaData[GetDefaultController()].Effectors.Count == 0)
                {
                    if (effector is JalveVio.Bottango.Articulation.Dynamixel)
                    {
                        controllerMetaData[GetDefaultController()].SetCommunicationType(SerialCommunicationType.Dynamixel, false, new List<IHardwareEffector>());
                        return GetDefaultController();
                    }
                    controllerMetaData[GetDefaultController()].SetCommunicationType(SerialCommunicationType.Serial, false, new List<IHardwareEffector>());
                    return GetDefaultController();
                    
                }
                else
                {
                    SerialCommunicationType newCommunicationType = SerialCommunicationType.Serial;
                    if (effector is JalveVio.Bottango.Articulation.Dynamixel)
                    {
                        newCommunicationType = SerialCommunicationType.Dynamixel;
                    }

                    // The new driver is added to the coordinator and to controllerMetaData, but no
                    // UIEvent_ControllerCreated is sent from here.
                    SerialControllerMetaData serialControllerMetaData = new SerialControllerMetaData("New Driver");
                    serialControllerMetaData.SetCommunicationType(newCommunicationType, false, new List<IHardwareEffector>());
                    SerialController serialController = serialCoordinator.CreateController(serialControllerMetaData.GenerateConfiguration());
                    controllerMetaData.Add(serialController, serialControllerMetaData);
                    return serialController;
                }

            }
            return null;
        }

        public List<SerialController> GetAllControllers()
        {
            return serialCoordinator.GetControllers();
        }

        /// <summary>
        /// Returns the first driver, in coordinator order, whose metadata lists the effector, or
        /// null when none does.
        /// </summary>
        public SerialController GetControllerForHardwareEffector(IHardwareEffector effector)
        {
            foreach (SerialController controller in GetAllControllers())
            {
                if (controllerMetaData[controller].Effectors.Contains(effector))
                {
                    return controller;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds which live driver currently uses a port name, so that open attempts can report
        /// collisions; stopped drivers never match.
        /// </summary>
        public SerialController GetLiveControllerForUSBPortName(string portName)
        {
            foreach (SerialController controller in serialCoordinator.GetControllers())
            {
                if (controller.IsLive)
                {
                    // A relay peer matches only on its secondary USB port, and only while that
                    // port is enabled, named the same and reported as SecondaryPortOpened; other
                    // drivers match on LastOpenedPort.
                    if (controllerMetaData[controller].communicationType == SerialCommunicationType.Relay)
                    {
                        if (controllerMetaData[controller].communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData &&
                        (controllerMetaData[controller].communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).secondaryPortEnabled &&
                        (controllerMetaData[controller].communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).lastSecondarySerialPort == portName &&
                        (controllerMetaData[controller].communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).lastSecondaryPortStatus == SerialControllerStatus.SecondaryPortOpened
                        )
                        {
                            return controller;
                        }
                    }
                    else
                    {
                        // For networked drivers LastOpenedPort holds the port number as a string,
                        // so passing a number string finds a live network driver on that port.
                        if (controllerMetaData[controller].LastOpenedPort == portName)
                        {
                            return controller;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// With allowIfDuplicate true it returns the first driver with that name; with false it
        /// returns the driver only if the name is unique. For example, two drivers named "Arm" give
        /// the first one with true and null with false.
        /// </summary>
        public SerialController GetControllerForControllerName(string controllerName, bool allowIfDuplicate)
        {
            SerialController controllerFound = null;
            foreach (var controller in serialCoordinator.GetControllers())
            {
                if (controllerMetaData[controller].Name == controllerName)
                {
                    if(controllerFound != null && !allowIfDuplicate)
                    {
                        return null;
                    }

                    controllerFound = controller;

                    if (allowIfDuplicate)
                    {
                        break;
                    }
                }
            }
            return controllerFound;
        }

        /// <summary>
        /// Looks up the tracked driver whose metadata is the given object, compared with ==; a null
        /// argument or no match gives null.
        /// </summary>
        public SerialController GetControllerForMetadata(SerialControllerMetaData metaData)
        {
            if(metaData == null)
            {
                return null;
            }

            foreach (SerialController controller in serialCoordinator.GetControllers())
            {
                if (controllerMetaData.ContainsKey(controller) && controllerMetaData[controller] == metaData)
                {
                    return controller;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the tracked metadata; an untracked driver gives null, with an error logged if it
        /// is one of the search helper's controllers and a warning logged when no helper exists.
        /// </summary>
        public SerialControllerMetaData GetMetaDataForController(SerialController controller)
        {
            if (controllerMetaData.ContainsKey(controller))
            {
                return controllerMetaData[controller];
            }

            // While a helper exists, an untracked driver that is not a search controller returns
            // null without any log.
            if (uIDSearchHelper != null)
            {
                FakeSearchController searchTarget = uIDSearchHelper.GetSearchControllerForController(controller);
                if (searchTarget != null)
                {
                    Utils.Log("Cannot get metadata for a search controller", controller, LogLevel.Error);
                }
                return null;
            }

            Utils.Log("Requested metadata for an untracked controller", LogLevel.Warning);
            return null;
        }

        /// <summary>
        /// Search loop started by SetLive(true); each pass waits searchInterval seconds, then
        /// collects search results, checks or opens each driver, and finally starts or retires the
        /// UID search.
        /// </summary>
        private IEnumerator AttemptStartAllControllers()
        {
            while (true)
            {
                yield return new WaitForSeconds(searchInterval);

                // Results are processed before the drivers are walked, so ports the helper found
                // are available to this same pass's open attempts.
                if(uIDSearchHelper != null)
                {
                    uIDSearchHelper.ProcessSearchResults();
                }

                List<SerialController> controllers = serialCoordinator.GetControllers();

                // Only live drivers reporting Connected are rechecked; drivers that are live in
                // any other status, such as still waiting for a handshake, are left alone this
                // pass.
                foreach (SerialController controller in controllers)
                {
                    if (controller.IsLive)
                    {
                        if (controllerMetaData[controller].Status == SerialControllerStatus.Connected)
                        {
                            ConfirmControllerOpen(controller);
                        }
                    }
                    else
                    {
                        OpenOrUpdateStatusOnSerialController(controller);
                    }
                }
                
                // Drivers queued during this pass's open attempts start searching at its end, so
                // for example a UID driver gets NoMatchingUID on pass one, is queued, and can get
                // its port from the helper on a later pass.
                if(controllersWaitingForSearcher.Count > 0)
                {
                    if(uIDSearchHelper == null)
                    {
                        uIDSearchHelper = new SerialUIDSearchHelper();
                    }
                    uIDSearchHelper.BeginSearchControllers(controllersWaitingForSearcher, commsStoppingPorts, DRIVER_VERSION, DRIVER_API);
                }
                else
                {
                    // The helper is only retired when nothing waits and the helper itself reports
                    // that it can be disposed.
                    if (uIDSearchHelper != null)
                    {
                        if (uIDSearchHelper.CanDispose())
                        {
                            uIDSearchHelper.Dispose();
                            uIDSearchHelper = null;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns false for 13 error, upload and bridge statuses, so a not-live status does not
        /// overwrite them; for example BadVersion stays visible on a driver whose autoconnect is
        /// disabled.
        /// </summary>
        private bool StatusCanBeOverwrittenWithNotLive(SerialControllerStatus status)
        {
            switch (status)
            {
                case SerialControllerStatus.CantOpenPort:
                case SerialControllerStatus.CommandUndelivered:
                case SerialControllerStatus.BridgeHasPeerError:
                case SerialControllerStatus.PeerWasLost:
                case SerialControllerStatus.MiscError:
                case SerialControllerStatus.BadVersion:
                case SerialControllerStatus.Uploading:
                case SerialControllerStatus.UploadFailed:
                case SerialControllerStatus.UploadingSuccess:
                case SerialControllerStatus.BridgeNotConnected:
                case SerialControllerStatus.NoBridge:
                case SerialControllerStatus.NoBridgeInProject:
                case SerialControllerStatus.BridgeBadVersion:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// One open attempt for a stopped driver: it checks in order for paused, master not live,
        /// disabled and a bad bridge version, then branches on the communication type to find a
        /// target, reject collisions and start the driver.
        /// </summary>
        private void OpenOrUpdateStatusOnSerialController(SerialController controller)
        {
            SerialControllerMetaData metaData = controllerMetaData[controller];
            // A paused driver is skipped without any status change, so its current status stays as
            // it is.
            if (metaData.AutoconnectPaused)
            {
                return;
            }
            if (live == false)
            {
                UpdateStatus(controller, SerialControllerStatus.MasterNotLive);
                return;
            }
            // A disabled driver never opens; it shows ControllerNotLive unless its current status
            // is one of the error or upload statuses kept by StatusCanBeOverwrittenWithNotLive.
            if (metaData.AutoconnectDisabled)
            {
                if (StatusCanBeOverwrittenWithNotLive(metaData.Status))
                {
                    UpdateStatus(controller, SerialControllerStatus.ControllerNotLive);
                }
                return;
            }

            // A relay peer is refused while its bridge's driver version is not good, even before
            // its bridge link is checked further below.
            if (metaData.IsRelayPeer() && metaData.GetBridgeController() != null && GetMetaDataForController(metaData.GetBridgeController()).DriverVersionGood == false)
            {
                UpdateStatus(controller, SerialControllerStatus.BridgeBadVersion);
                return;
            }



            // USB serial: GetUSBPortNameForController returns a status on failure or null with the
            // chosen port on success.
            if (metaData.communicationType == SerialCommunicationType.Serial)
            {
                string port;
                SerialControllerStatus? result = GetUSBPortNameForController(controller, out port);

                if (result != null)
                {
                    USBPortConnectionMetaData.PortStrategy searchMethod = metaData.communicationTypeMetaData.portConnectionMetaData.portStrategy;

                    // Failures under UID, FirstAvailable or NamedBoard queue the driver for the
                    // search helper, whose results let a later pass find the port.
                    if (searchMethod == USBPortConnectionMetaData.PortStrategy.UID
                        || searchMethod == USBPortConnectionMetaData.PortStrategy.FirstAvailable
                        || searchMethod == USBPortConnectionMetaData.PortStrategy.NamedBoard)
                    {
                        if (!controllersWaitingForSearcher.Contains(controller))
                        {
                            controllersWaitingForSearcher.Add(controller);
                        }
                    }
                    UpdateStatus(controller, result.GetValueOrDefault());
                }
                else
                {
                    // The port is recorded before starting so GetLiveControllerForUSBPortName can
                    // see this driver on it once it is live.
                    metaData.LastOpenedPort = port;
                    BridgeStartArguments_Serial arguments = new BridgeStartArguments_Serial();
                    arguments.baudRate = GetMetaDataForController(controller).communicationTypeMetaData.portConnectionMetaData.BaudRate;
                    arguments.portName = port;
                    arguments.VersionNumber = DRIVER_VERSION;
                    arguments.APIVersion = DRIVER_API;
                    SerialControllerLoopConfiguration loopConfiguration = metaData.GenerateLoopConfiguration(arguments);
                    ICommandConfiguration commandConfiguration = metaData.GenerateCommandConfiguration(controller, false);

                    // A driver that has found its port no longer needs the search, so it leaves
                    // the queue and the helper is told its search is complete.
                    if(controllersWaitingForSearcher.Contains(controller))
                    {
                        controllersWaitingForSearcher.Remove(controller);
                        if (uIDSearchHelper != null)
                        {
                            uIDSearchHelper.MarkSearchingControllerComplete(controller);
                        }
                    }
                    
                    controller.Start(loopConfiguration, commandConfiguration, callbacksHandler);
                    // WaitingForHandshake is not set over HandshakeTimedOut, so a timeout stays
                    // visible while retries go on.
                    if (metaData.Status != SerialControllerStatus.HandshakeTimedOut)
                    {
                        UpdateStatus(controller, SerialControllerStatus.WaitingForHandshake);
                    }
                    
                }
            }
            else if (metaData.communicationType == SerialCommunicationType.NetworkedSockets)
            {
                // Networked sockets: the open is refused when another live driver already uses
                // this port number or when the running API server listens on the same port.
                SerialCommunicationType_Networked_MetaData networkedMetaData = metaData.communicationTypeMetaData as SerialCommunicationType_Networked_MetaData;
                SerialController foundController = GetLiveControllerForUSBPortName(networkedMetaData.networkPort.ToString());
                if (foundController != null)
                {
                    UpdateStatus(controller, SerialControllerStatus.CollidedNetworkController);
                    return;
                }
                if (APIManager.Instance.ServerLive && ProjectDefaults.Instance.defaults.apiPort == networkedMetaData.networkPort)
                {
                    UpdateStatus(controller, SerialControllerStatus.CollidedAPIPort);
                    return;
                }
                metaData.LastOpenedPort = networkedMetaData.networkPort.ToString();
                // Unlike the serial branch, the waiting status is set before Start.
                UpdateStatus(controller, SerialControllerStatus.WaitingForNetworkConnection);
                BridgeStartArguments_Networked arguments = new BridgeStartArguments_Networked();
                arguments.port = networkedMetaData.networkPort;
                arguments.VersionNumber = DRIVER_VERSION;
                arguments.APIVersion = DRIVER_API;
                SerialControllerLoopConfiguration loopConfiguration = metaData.GenerateLoopConfiguration(arguments);
                ICommandConfiguration commandConfiguration = metaData.GenerateCommandConfiguration(controller, false);
                controller.Start(loopConfiguration, commandConfiguration, callbacksHandler);
            }
            else if (metaData.communicationType == SerialCommunicationType.Dynamixel)
            {
                // Dynamixel: an empty desired port gives BadExactPort; otherwise the port must
                // appear in the system list by exact name and must not be in use or still closing.
                SerialCommunicationType_Dynamixel_MetaData dynamixelMetaData = metaData.communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData;
                if (dynamixelMetaData.desiredPort == string.Empty)
                {
                    UpdateStatus(controller, SerialControllerStatus.BadExactPort);
                    return;
                }

                List<string> allPortNames = SerialPortsUtility.GetAllPossiblePorts();
                string foundPort = string.Empty;
                bool foundMultipleHits = false;

                foreach (string possiblePort in allPortNames)
                {
                    if (possiblePort == dynamixelMetaData.desiredPort)
                    {
                        if (foundPort == string.Empty)
                        {
                            foundPort = possiblePort;
                        }
                        else
                        {
                            if (possiblePort != foundPort)
                            {
                                foundMultipleHits = true;
                            }
                        }
                    }
                }

                if (foundMultipleHits)
                {
                    UpdateStatus(controller, SerialControllerStatus.MultipleQueryHits);
                    return;
                }

                if (foundPort == string.Empty)
                {
                    UpdateStatus(controller, SerialControllerStatus.NoPort);
                    return;
                }

                // Any live driver on the port counts as a collision here, with no exception made
                // for this driver itself.
                SerialController foundController = GetLiveControllerForUSBPortName(foundPort);
                if (foundController != null)
                {
                    UpdateStatus(controller, SerialControllerStatus.CollidedController);
                    return;
                }

                // This driver still being in the stopping list blocks it too, whatever port it was
                // stopping on.
                foreach (SerialController stopController in commsStoppingPorts.GetAllStoppingPortControllers())
                {
                    if (stopController == controller || stopController.Port == foundPort)
                    {
                        UpdateStatus(controller, SerialControllerStatus.PortStillClosing);
                        return;
                    }
                }

                foreach (string stoppingPort in commsStoppingPorts.GetAllStoppingPortStrings())
                {
                    if (stoppingPort == foundPort)
                    {
                        UpdateStatus(controller, SerialControllerStatus.PortStillClosing);
                        return;
                    }
                }

                // The Dynamixel branch starts the driver without setting a waiting status.
                metaData.LastOpenedPort = foundPort;
                BridgeStartArguments_Dynamixel arguments = new BridgeStartArguments_Dynamixel();
                arguments.portName = dynamixelMetaData.desiredPort;
                arguments.baudRate = dynamixelMetaData.baudRate;
                arguments.verbose = dynamixelMetaData.verboseLog;
                SerialControllerLoopConfiguration loopConfiguration = metaData.GenerateLoopConfiguration(arguments);
                ICommandConfiguration commandConfiguration = metaData.GenerateCommandConfiguration(controller, false);
                controller.Start(loopConfiguration, commandConfiguration, callbacksHandler);
            }
            else if (metaData.communicationType == SerialCommunicationType.Relay)
            {
                // Relay peer: needs a linked bridge that accepts commands and is live, and is then
                // started through that bridge.
                SerialCommunicationType_RelayPeer_MetaData relayMetaData = metaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData;
                // With no linked bridge the status tells apart a project that has some bridge
                // (NoBridge) from one that has none (NoBridgeInProject).
                if (relayMetaData.associatedBridgeControllerMetadata == null)
                {
                    foreach (SerialController otherController in GetAllControllers())
                    {
                        SerialControllerMetaData otherControllerMetaData = GetMetaDataForController(otherController);
                        if (otherControllerMetaData.IsRelayBridge())
                        {
                            UpdateStatus(controller, SerialControllerStatus.NoBridge);
                            return;
                        }
                    }
                    UpdateStatus(controller, SerialControllerStatus.NoBridgeInProject);
                    return;
                }

                SerialControllerMetaData bridgeControllerMetaData = GetMetaDataForController(metaData.GetBridgeController());
                // A bridge listening only to exported animations, whether fixed or toggleable,
                // does not take commands, so the peer is not started.
                if (bridgeControllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata != null)
                {
                    if (bridgeControllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.listenState == SharedCalveVanAPIMetaData.ListenState.ExportedAnimationsOnly
                        || bridgeControllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.listenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_Exported)
                    {
                        UpdateStatus(controller, SerialControllerStatus.BridgeNotAcceptingCommands);
                        return;
                    }
                }

                
                BridgeStartArguments_Relay arguments = new BridgeStartArguments_Relay();
                arguments.peerController = controller;
                arguments.bridgeController = GetControllerForMetadata(relayMetaData.associatedBridgeControllerMetadata);
                // The secondary port name and baud rate are passed as delegates, so the port
                // lookup runs when the delegate is invoked rather than here.
                arguments.GetSecondarySerialPortName = () => {
                    string port = string.Empty;
                    if ((metaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).secondaryPortEnabled)
                    {
                        SerialControllerStatus? result = GetUSBPortNameForController(controller, out port);
                        if (result != null)
                        {
                            // On a lookup failure the status is reported through the callback
                            // handler and the returned port is empty, since
                            // GetUSBPortNameForController empties it on every failure.
                            callbacksHandler.OnSecondarySerialPortDiscorveryError(controller, port, result.GetValueOrDefault());
                        }
                    }
                    return port;
                };

                // Returns the peer's baud rate, or 0 with an error logged when the peer has no
                // port metadata.
                arguments.GetSecondarySerialBaudRate = () => {
                    if (metaData.communicationTypeMetaData.portConnectionMetaData != null)
                    {
                        return metaData.communicationTypeMetaData.portConnectionMetaData.BaudRate;
                    }
                    Utils.Log("Cannot get secondary buad rate, no metadata", LogLevel.Error);
                    return 0;
                    
                };
                arguments.VersionNumber = DRIVER_VERSION;
                arguments.APIVersion = DRIVER_API;

                // The arguments are built before this check, but Start is only called once the
                // bridge driver is live; otherwise the peer waits, showing BridgeNotConnected
                // unless a kept status is already shown.
                if (!arguments.bridgeController.IsLive)
                {
                    if (StatusCanBeOverwrittenWithNotLive(metaData.Status))
                    {
                        UpdateStatus(controller, SerialControllerStatus.BridgeNotConnected);
                    }
                    return;
                }

                SerialControllerLoopConfiguration loopConfiguration = metaData.GenerateLoopConfiguration(arguments);
                ICommandConfiguration commandConfiguration = metaData.GenerateCommandConfiguration(controller, false);
                controller.Start(loopConfiguration, commandConfiguration, callbacksHandler);

                if (metaData.Status != SerialControllerStatus.HandshakeTimedOut)
                {
                    UpdateStatus(controller, SerialControllerStatus.WaitingForHandshake);
                }
            }
        }

        /// <summary>
        /// Picks a USB port by the driver's port strategy; it returns a status on failure with
        /// portName empty, or null with portName set on success.
        /// </summary>
        private SerialControllerStatus? GetUSBPortNameForController(SerialController controller, out string portName)
        {
            USBPortConnectionMetaData metaData = GetMetaDataForController(controller).communicationTypeMetaData.portConnectionMetaData;
            // With no port metadata it logs and also returns null, with portName left empty.
            if(metaData == null)
            {
                portName = string.Empty;
                Utils.Log("Cannot get port for driver with no port metadata", LogLevel.Error);
                return null;
            }

            string foundPort = string.Empty;
            bool foundMultipleHits = false;
            
            List<string> allPortNames = SerialPortsUtility.GetAllPossiblePorts();
            switch (metaData.portStrategy)
            {
                // Select: the port must appear in the system list with exactly the saved path; an
                // empty path gives BadExactPort.
                case USBPortConnectionMetaData.PortStrategy.Select:
                    if (metaData.SearchExactPath == string.Empty)
                    {
                        portName = string.Empty;
                        return SerialControllerStatus.BadExactPort;
                    }
                    foreach (string possiblePort in allPortNames)
                    {

                        if (possiblePort == metaData.SearchExactPath)
                        {
                            if (foundPort == string.Empty)
                            {
                                foundPort = possiblePort;
                            }
                            else
                            {
                                if (possiblePort != foundPort)
                                {
                                    foundMultipleHits = true;
                                }
                            }
                        }
                    }
                    break;
                // Search: the port name must contain the query, and an empty query gives
                // EmptyQuery.
                case USBPortConnectionMetaData.PortStrategy.Search:
                    if (metaData.SearchQuery == string.Empty)
                    {
                        portName = string.Empty;
                        return SerialControllerStatus.EmptyQuery;
                    }
                    bool hasMatchingQuery = false;
                    // Queries of two Search drivers collide when one contains the other. For
                    // example, "COM3" and "COM31" give CollidedQuery, since either could claim the
                    // other's port.
                    foreach (SerialController otherController in serialCoordinator.GetControllers())
                    {
                        if (otherController != controller)
                        {
                            SerialControllerMetaData otherMetaData = controllerMetaData[otherController];
                            if (otherMetaData.communicationType == SerialCommunicationType.Serial)
                            {
                                USBPortConnectionMetaData otherPortMetaData = (otherMetaData.communicationTypeMetaData as SerialCommunicationType_USBSerial_MetaData).portConnectionMetaData;
                                if (otherPortMetaData.portStrategy == USBPortConnectionMetaData.PortStrategy.Search
                                    && otherPortMetaData.SearchQuery != string.Empty)
                                {
                                    if (otherPortMetaData.SearchQuery.Contains(metaData.SearchQuery) || metaData.SearchQuery.Contains(otherPortMetaData.SearchQuery))
                                    {
                                        hasMatchingQuery = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (hasMatchingQuery)
                    {
                        portName = string.Empty;
                        return SerialControllerStatus.CollidedQuery;
                    }

                    // Two different ports containing the query give MultipleQueryHits. For
                    // example, with query "COM3" both "COM3" and "COM31" match.
                    foreach (string possiblePort in allPortNames)
                    {
                        if (possiblePort.Contains(metaData.SearchQuery))
                        {
                            if (foundPort == string.Empty)
                            {
                                foundPort = possiblePort;
                            }
                            else
                            {
                                if (possiblePort != foundPort)
                                {
                                    foundMultipleHits = true;
                                }
                            }
                        }
                    }
                    break;
                // UID: a null UID gives NoIDForSearch; without a search helper foundPort stays
                // empty, which ends as NoMatchingUID below.
                case USBPortConnectionMetaData.PortStrategy.UID:
                    if (metaData.SearchUID == null)
                    {
                        portName = string.Empty;
                        return SerialControllerStatus.NoIDForSearch;
                    }
                    if(uIDSearchHelper != null)
                    {
                        foundPort = uIDSearchHelper.GetPortForUID(metaData.SearchUID, allPortNames);
                    }
                
                    break;
                // FirstAvailable and NamedBoard only offer the helper ports not live on another
                // driver; this driver's own port stays eligible. Without a helper the result is
                // NoPort.
                case USBPortConnectionMetaData.PortStrategy.FirstAvailable:
                    if (uIDSearchHelper != null)
                    {
                       List<string> validFirstAvailablePorts = new List<string>();
                        foreach (string possiblePort in allPortNames)
                        {
                            SerialController lostController = GetLiveControllerForUSBPortName(possiblePort);
                            if (lostController == null || lostController == controller)
                            {
                                validFirstAvailablePorts.Add(possiblePort);
                            }
                        }
                        foundPort = uIDSearchHelper.GetFirstUnushedHandshakePort(validFirstAvailablePorts);
                    }                
                    break;
                case USBPortConnectionMetaData.PortStrategy.NamedBoard:
                    if (uIDSearchHelper != null)
                    {
                        List<string> validFirstAvailablePorts = new List<string>();
                        foreach (string possiblePort in allPortNames)
                        {
                            SerialController lostController = GetLiveControllerForUSBPortName(possiblePort);
                            if (lostController == null || lostController == controller)
                            {
                                validFirstAvailablePorts.Add(possiblePort);
                            }
                        }
                        foundPort = uIDSearchHelper.GetFirstUnushedNamedBoardPort(validFirstAvailablePorts, metaData.searchNamedBoards);
                    }
                    break;
            }
            // The checks below run in order: multiple hits, no port, another live driver on the
            // port, a port still closing, then a port the search helper still holds.
            if (foundMultipleHits)
            {
                portName = string.Empty;
                return SerialControllerStatus.MultipleQueryHits;
            }
            if (foundPort == string.Empty)
            {
                portName = string.Empty;
                if(metaData.portStrategy == USBPortConnectionMetaData.PortStrategy.UID)
                {
                    return SerialControllerStatus.NoMatchingUID;
                }
                return SerialControllerStatus.NoPort;
            }
            else
            {
                // The port being live on this same driver is not a collision.
                SerialController foundController = GetLiveControllerForUSBPortName(foundPort);
                if (foundController != null && foundController != controller)
                {
                    portName = string.Empty;
                    return SerialControllerStatus.CollidedController;
                }
                else
                {
                    // This driver still being in the stopping list blocks the open whatever port
                    // it was closing, as in the Dynamixel branch.
                    List<SerialController> stoppingControllers = new List<SerialController>();
                    stoppingControllers.AddRange(commsStoppingPorts.GetAllStoppingPortControllers());
                    foreach (SerialController stopController in stoppingControllers)
                    {
                        if (stopController == controller || stopController.Port == foundPort)
                        {
                            portName = string.Empty;
                            return SerialControllerStatus.PortStillClosing;
                        }
                    }
                    List<string> stoppingStrings = new List<string>();
                    stoppingStrings.AddRange(commsStoppingPorts.GetAllStoppingPortStrings());
                    foreach (string stoppingPort in stoppingStrings)
                    {
                        if (stoppingPort == foundPort)
                        {
                            portName = string.Empty;
                            return SerialControllerStatus.PortStillClosing;
                        }
                    }

                    // The search helper may still hold a port it is probing, so the open is put
                    // off with PortStillClosing until the helper lets it go.
                    if (uIDSearchHelper != null && uIDSearchHelper.IsPortOwnedBySearch(foundPort))
                    {
                        Utils.Log("Delaying controller open while search still owns port: " + foundPort, LogLevel.Info);
                        portName = string.Empty;
                        return SerialControllerStatus.PortStillClosing;
                    }
                        
                    else
                    {
                        portName = foundPort;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// For serial drivers, this stops the driver when its last successful port is no longer
        /// listed, and for network drivers when the device hung up; the next start waits for it
        /// again. For relay peers, it stops the peer when the bridge is missing or not Connected.
        /// </summary>
        public void ConfirmControllerOpen(SerialController controller)
        {
            // The search loop calls this each pass for live drivers whose status is Connected.
            SerialControllerMetaData metaData = GetMetaDataForController(controller);
            if (metaData.communicationType == SerialCommunicationType.Serial)
            {
                //for serial we will periodically confirm that it has NOT been unplugged
                
                if (!SerialPortsUtility.GetAllPossiblePorts().Contains(metaData.LastSuccessfulPort))
                {
                    StopController(controller);
                    UpdateStatus(controller, SerialControllerStatus.NoPort);
                }
                // This check also runs after an unplug stop above; while the flag is set, the
                // status becomes NoBridge or NoBridgeInProject, depending on whether any bridge
                // exists, without stopping the driver.
                if(metaData.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition)
                {
                    foreach (SerialController otherController in GetAllControllers())
                    {
                        SerialControllerMetaData otherControllerMetaData = GetMetaDataForController(otherController);
                        if (otherControllerMetaData.IsRelayBridge())
                        {
                            UpdateStatus(controller, SerialControllerStatus.NoBridge);
                            return;
                        }
                    }
                    UpdateStatus(controller, SerialControllerStatus.NoBridgeInProject);
                    return;
                }

            }
            else if (metaData.communicationType == SerialCommunicationType.NetworkedSockets && !controller.IsPortOpen)
            {
                // The status is set after StopController, replacing the ControllerNotLive that
                // StopController sets.
                StopController(controller);
                UpdateStatus(controller, SerialControllerStatus.WaitingForNetworkConnection);
            }
            else if (metaData.IsRelayPeer())
            {
                // A peer whose bridge is gone or not Connected is stopped, and the next pass's
                // open attempt then reports why.
                SerialController bridgeController = metaData.GetBridgeController();
                if (bridgeController == null || GetMetaDataForController(bridgeController).Status != SerialControllerStatus.Connected)
                {
                    StopController(controller);
                }
            }
            
        }

        /// <summary>
        /// The only place here that writes a driver's status; the UI event is sent on every call,
        /// even when the status has not changed.
        /// </summary>
        private void UpdateStatus(SerialController controller, SerialControllerStatus status)
        {
            controllerMetaData[controller].Status = status;
            EventsManager.Instance.SendEvent(new UIEvent_ControllerStatusChanged(controller, status));
        }

        /// <summary>
        /// Acts only on a change: going live starts the search coroutine and going not live stops
        /// it and all drivers. Both send a master live event, and repeated calls with the same
        /// value do nothing.
        /// </summary>
        public void SetLive(bool live)
        {
            Utils.Log("Set master live: " + live.ToString(), LogLevel.Info);
            //trying to enter live
            if (this.live == false && live == true)
            {
                // Going live is refused while the animation player is playing; live stays false
                // and no event is sent.
                if (AnimationManager.Instance.animationPlayer.Playing)
                {
                    Debug.LogWarning("Attempted to set master live while playing. Abort!");
                    return;
                }

                this.live = true;
                searchCoroutine = StartCoroutine(AttemptStartAllControllers());
                JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_MasterLiveStateChanged(true));
            }
            //trying to exit out of live
            else if (this.live == true && live == false)
            {
                if (searchCoroutine != null)
                {
                    StopCoroutine(searchCoroutine);
                }
                // StopAll sets each driver to ControllerNotLive, which the loop below replaces
                // with MasterNotLive.
                StopAll();
                foreach (SerialController controller in GetAllControllers())
                {
                    UpdateStatus(controller, SerialControllerStatus.MasterNotLive);
                }

                if(uIDSearchHelper != null)
                {
                    uIDSearchHelper.Dispose();
                    uIDSearchHelper = null;
                }

                controllersWaitingForSearcher = new List<SerialController>();
                this.live = false;
                JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_MasterLiveStateChanged(false));
            }
        }

        /// <summary>
        /// Enabling turns autoreconnect back on, so the next search pass opens the driver;
        /// disabling turns it off and stops the driver at once. Calls that match the current state
        /// do nothing.
        /// </summary>
        public void SetControllerLive(SerialController controller, bool live)
        {
            SerialControllerMetaData data = controllerMetaData[controller];
            if (data.AutoconnectDisabled == true && live == true)
            {
                data.EnableAutoreconnect();
                Utils.Log("Set controller live: " + controllerMetaData[controller].Name, LogLevel.Info);
            }
            else if (data.AutoconnectDisabled == false && live == false)
            {
                Utils.Log("Set controller not live: " + controllerMetaData[controller].Name, LogLevel.Info);
                data.DisableAutoreconnect();
                StopController(controller);
            }
        }

        /// <summary>
        /// Runs every frame to pump the callback handler and the search helper, independently of
        /// the slower search coroutine.
        /// </summary>
        private void Update()
        {
            if(callbacksHandler != null)
            {
                callbacksHandler.Update();
            }

            if(uIDSearchHelper != null)
            {
                uIDSearchHelper.Update();
            }
        }

        /// <summary>
        /// Clears the effector curves on every driver without stopping or disconnecting any of
        /// them.
        /// </summary>
        public void StopAllMovement()
        {
            Utils.Log("Stop all movement", LogLevel.Info);
            foreach (SerialController controller in GetAllControllers())
            {
                controller.ClearAllEffectorCurves();
            }
        }

        /// <summary>
        /// Only a new project load is handled; a restore is started through InitAsRestore instead.
        /// </summary>
        public void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_NewProjectLoaded)
            {
                InitAsNew();
            }
        }

        /// <summary>
        /// Stops a live driver and always sets ControllerNotLive, even when it was already stopped;
        /// the driver must be tracked, since its name is read from controllerMetaData.
        /// </summary>
        public void StopController(SerialController controller)
        {
            Utils.Log("Stop controller: "+ controllerMetaData[controller].Name, LogLevel.Info);
            if (controller.IsLive)
            {
                // The port is marked as stopping before Stop, so open attempts see
                // PortStillClosing until HandleControllerFullyStopped reports that it is closed.
                commsStoppingPorts.AddStoppingPort(controller);
                controller.Stop();
                // Motors on a stopped driver are marked as no longer synchronized.
                foreach (IHardwareEffector effector in controllerMetaData[controller].Effectors)
                {
                    if (effector is Motor)
                    {
                        (effector as Motor).SetSynchronized(false);
                    }
                }
            }
            else
            {
                Utils.Log("Controller already stopped: " + controllerMetaData[controller].Name, LogLevel.Info);
            }
            UpdateStatus(controller, SerialControllerStatus.ControllerNotLive);
        }

        /// <summary>
        /// Clears the stopping entry for the driver and port once closing has finished, so that
        /// port can be opened again.
        /// </summary>
        public void HandleControllerFullyStopped(SerialController source, string portName)
        {
            // The ContainsKey guard lets this log even when the driver is no longer tracked, as
            // after DeleteController has removed it.
            Utils.Log("Stop controller completed on port: " + portName + (Instance.controllerMetaData.ContainsKey(source) ? " name: " + Instance.controllerMetaData[source].Name : "" ), LogLevel.Info);
            commsStoppingPorts.ClearStoppingPort(source, portName);
        }

        /// <summary>
        /// Queues a driver whose secondary port search failed if its strategy needs the helper, and
        /// starts the helper's search at once instead of waiting for the next pass.
        /// </summary>
        public void HandleSecondaryPortSearchingForUIDFailed(SerialController controller)
        {
            USBPortConnectionMetaData.PortStrategy searchMethod = GetMetaDataForController(controller).communicationTypeMetaData.portConnectionMetaData.portStrategy;

            if (searchMethod == USBPortConnectionMetaData.PortStrategy.UID
                || searchMethod == USBPortConnectionMetaData.PortStrategy.FirstAvailable
                || searchMethod == USBPortConnectionMetaData.PortStrategy.NamedBoard)
            {
                if (!controllersWaitingForSearcher.Contains(controller))
                {
                    controllersWaitingForSearcher.Add(controller);
                }
            }

            if(uIDSearchHelper == null)
            {
                uIDSearchHelper = new SerialUIDSearchHelper();
            }

            // The whole waiting list is passed, not only this driver, as in the search loop.
            uIDSearchHelper.BeginSearchControllers(controllersWaitingForSearcher, commsStoppingPorts, DRIVER_VERSION, DRIVER_API);
        }

        /// <summary>
        /// Removes a driver whose secondary port was found from the queue, marks its search
        /// complete, and retires the helper when nothing else waits and it can be disposed.
        /// </summary>
        public void HandleSecondaryPortSearchingForUIDSuccess(SerialController controller)
        {
            USBPortConnectionMetaData.PortStrategy searchMethod = GetMetaDataForController(controller).communicationTypeMetaData.portConnectionMetaData.portStrategy;

            if (searchMethod == USBPortConnectionMetaData.PortStrategy.UID
                || searchMethod == USBPortConnectionMetaData.PortStrategy.FirstAvailable
                || searchMethod == USBPortConnectionMetaData.PortStrategy.NamedBoard)
            {
                if (controllersWaitingForSearcher.Contains(controller))
                {
                    controllersWaitingForSearcher.Remove(controller);
                }
            }

            if (uIDSearchHelper != null)
            {
                uIDSearchHelper.MarkSearchingControllerComplete(controller);
                if(controllersWaitingForSearcher.Count == 0 && uIDSearchHelper.CanDispose())
                {
                    uIDSearchHelper.Dispose();
                    uIDSearchHelper = null;
                }
            }
        }
    }
}
