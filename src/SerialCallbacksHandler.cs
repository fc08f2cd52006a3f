/*
 * Turns callbacks from serial controllers into updates of each controller's metadata, status
 * changes and UI events. Most callbacks only enqueue a delegate on a ConcurrentQueue, so they can
 * be called from any thread; the work runs later, in enqueue order, when Update drains the queue.
 * A few callbacks also act at once on the calling thread, such as logging, storing a MAC address,
 * registering a relay peer id or parsing a lost-peer response. Status changes go through
 * UpdateStatus, which writes the metadata and then raises a UI event. For relay setups, OnError
 * and OnLostPeer push a peer's failure onto its bridge, and the wrong-version and listen-only
 * paths stop the peers.
 */
using System;
using CalveVan;
using System.Runtime.ExceptionServices;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using System.Text.RegularExpressions;
using JalveVio.Bottango.Articulation;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using JalveVio.Bottango;

/// <summary>
/// Each ISerialControllerCallbacks method either acts at once or enqueues a delegate. Delegates run
/// in the order they were enqueued, so later queued handlers see the metadata that earlier ones
/// wrote.
/// </summary>
public class SerialCallbacksHandler : ISerialControllerCallbacks
{
	/// <summary>
	/// Pending work for Update, oldest first. Reset replaces this queue with a new one.
	/// </summary>
	private ConcurrentQueue<Action> serialTimeEvents = new ConcurrentQueue<Action>();

	/// <summary>
	/// A single handler instance serves every incoming request. OnIncomingRequest only calls it
	/// from queued delegates, so it runs during Update.
	/// </summary>
	private IncomingRequestHandler requestHandler = new IncomingRequestHandler();

	/// <summary>
	/// When true, OnError returns at once. Nothing is logged, motors are not marked unsynchronized
	/// and no status changes.
	/// </summary>
	public bool supressErrors = false;

	/// <summary>
	/// Drops every action still queued without running it. This includes status changes and log
	/// forwarding that were already reported.
	/// </summary>
	public void Reset()
	{
		serialTimeEvents = new ConcurrentQueue<Action>();
	}

	/// <summary>
	/// Dequeues and runs actions until the queue is empty. An action that enqueues more work has it
	/// run in the same call. If an action throws, the exception leaves Update and the remaining
	/// actions stay queued for the next call.
	/// </summary>
	public void Update()
	{
		Action receivedEvent = null;
		while (serialTimeEvents.TryDequeue(out receivedEvent))
		{
			receivedEvent();
		}
	}

	/// <summary>
	/// Writes the status into the controller's metadata before sending the event, so a listener
	/// that reads the metadata already sees the new status. Every caller in this class invokes it
	/// from a queued delegate.
	/// </summary>
	private void UpdateStatus(SerialController controller, SerialControllerStatus status)
	{
		SerialControllerMetaData controllerData = SerialCommsManager.Instance.GetMetaDataForController(controller);
		controllerData.Status = status;
		EventsManager.Instance.SendEvent(new UIEvent_ControllerStatusChanged(controller, status));
	}

	/// <summary>
	/// Runs on the queue. It records the port that just worked and the reported driver version,
	/// then picks the resulting status.
	/// </summary>
	public void OnHandshakeSuccessful(SerialController controller, string driverVersion)
	{
		serialTimeEvents.Enqueue(delegate
		{
			SerialControllerMetaData controllerData = SerialCommsManager.Instance.GetMetaDataForController(controller);
			Utils.Log("sucessful handshake on controller with name: " + controllerData.Name, controller, LogLevel.Info);
			// LastOpenedPort becomes LastSuccessfulPort only once a handshake succeeds on it.
			controllerData.LastSuccessfulPort = controllerData.LastOpenedPort;
			controllerData.DriverVersion = driverVersion;
			controllerData.DriverVersionGood = true;
			// A controller flagged as waiting for its bridge to transition is not reported
			// Connected. Its status depends on whether any relay bridge exists among all
			// controllers.
			if (controllerData.communicationTypeMetaData.sharedSerialAPIMetadata != null && controllerData.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition)
			{
				foreach (SerialController serialController2 in SerialCommsManager.Instance.GetAllControllers())
				{
					if (SerialCommsManager.Instance.GetMetaDataForController(serialController2).IsRelayBridge())
					{
						// At least one relay bridge exists, so the status is NoBridge. The return
						// leaves the delegate and skips the NoBridgeInProject fallback below.
						UpdateStatus(controller, SerialControllerStatus.NoBridge);
						return;
					}
				}
				UpdateStatus(controller, SerialControllerStatus.NoBridgeInProject);
			}
			else
			{
				UpdateStatus(controller, SerialControllerStatus.Connected);
			}
		});
	}

	/// <summary>
	/// Only logs and sets HandshakeTimedOut. The controller is not stopped here.
	/// </summary>
	public void OnHandshakeTimeout(SerialController source)
	{
		serialTimeEvents.Enqueue(delegate
		{
			Utils.Log("Handshake Timeout on: " + SerialCommsManager.Instance.GetMetaDataForController(source).Name + ". Continuing to try and connect...", source, LogLevel.Info);
			UpdateStatus(source, SerialControllerStatus.HandshakeTimedOut);
		});
	}

	/// <summary>
	/// The reported version is stored even though it is wrong, and DriverVersionGood is cleared. If
	/// this controller is a relay bridge, each of its peers is stopped and marked BridgeBadVersion.
	/// </summary>
	public void OnHandshakeWrongVersion(SerialController source, string driverVersion)
	{
		serialTimeEvents.Enqueue(delegate
		{
			Utils.Log("incorrect handshake version on controller with name: " + SerialCommsManager.Instance.GetMetaDataForController(source).Name, source, LogLevel.Warning);
			SerialControllerMetaData controllerData = SerialCommsManager.Instance.GetMetaDataForController(source);
			controllerData.DriverVersion = driverVersion;
			controllerData.DriverVersionGood = false;
			UpdateStatus(source, SerialControllerStatus.BadVersion);
			if (controllerData.IsRelayBridge())
			{
				foreach (SerialController peer in controllerData.GetPeerControllers())
				{
					SerialCommsManager.Instance.StopController(peer);
					UpdateStatus(peer, SerialControllerStatus.BridgeBadVersion);
				}
			}
		});
	}

	/// <summary>
	/// The log line is written at once on the calling thread. The status change and the stopping of
	/// every peer controller wait for Update.
	/// </summary>
	public void OnControllerReportedListenOnly(SerialController source)
	{
		Utils.Log("listen only reported on controller with name: " + SerialCommsManager.Instance.GetMetaDataForController(source).Name, source, LogLevel.Info);
		serialTimeEvents.Enqueue(delegate
		{
			UpdateStatus(source, SerialControllerStatus.NotAcceptingCommands);
			SerialControllerMetaData data = SerialCommsManager.Instance.GetMetaDataForController(source);
			foreach (SerialController peer in data.GetPeerControllers())
			{
				SerialCommsManager.Instance.StopController(peer);
			}
		});
	}

	/// <summary>
	/// Applies the reported modules to the metadata. It then checks for a driver that reports
	/// itself as a relay peer while the project treats it as something other than Relay. The
	/// modules-updated event is sent on every path.
	/// </summary>
	public void OnControllerModulesReported(SerialController source, SerialControllerModules modules)
	{
		serialTimeEvents.Enqueue(delegate
		{
			SerialControllerMetaData controllerData = SerialCommsManager.Instance.GetMetaDataForController(source);
			// Read before HandleModulesSet runs. The flag checked below comes from this reference.
			SharedCalveVanAPIMetaData metaData = controllerData.communicationTypeMetaData.sharedSerialAPIMetadata;
			controllerData.HandleModulesSet(modules);
			// Mismatch case: the hardware says it is a peer, but the project's communication type
			// is not Relay.
			if (modules.relayType == SharedCalveVanAPIMetaData.RelayType.Peer && controllerData.communicationType != SerialCommunicationType.Relay)
			{
				// A pending request to go back to USB serial takes priority. The controller is
				// switched to USB instead of being matched to a bridge.
				if (metaData.switchControllerToUSBSerialOnReboot)
				{
					SerialControllerCommunicationSwitcherUtil switcherUtil = new SerialControllerCommunicationSwitcherUtil(null);
					switcherUtil.SetUSB(source);
				}
				else
				{
					SerialController matchingBridgeController = null;
					// Finds the first relay bridge whose last received MAC matches the bridge MAC
					// that this driver reported. Controllers with no MAC stored yet, or without
					// shared API metadata, are skipped.
					if (modules.bridgeMac != null)
					{
						foreach (SerialController serialController in SerialCommsManager.Instance.GetAllControllers())
						{
							byte[] otherLastRecievedMAC = SerialCommsManager.Instance.GetMetaDataForController(serialController).communicationTypeMetaData.sharedSerialAPIMetadata?.lastRecievedMACAddress;
							if (otherLastRecievedMAC != null && SharedCalveVanAPIMetaData.MacMatches(modules.bridgeMac, otherLastRecievedMAC) && SerialCommsManager.Instance.GetMetaDataForController(serialController).IsRelayBridge())
							{
								matchingBridgeController = serialController;
								break;
							}
						}
					}
					// A matching bridge was found, so the controller is converted to Relay with no
					// effectors, given no active peer id, linked to that bridge's metadata, then
					// stopped and marked Resetting.
					if (matchingBridgeController != null)
					{
						Utils.Log("Non matching peer state reported on : " + SerialCommsManager.Instance.GetMetaDataForController(source).Name + " but bridge mac matches existing controller: " + matchingBridgeController.Name, source, LogLevel.Warning);
						controllerData.SetCommunicationType(SerialCommunicationType.Relay, registerCommandState: false, new List<IHardwareEffector>());
						controllerData.communicationTypeMetaData.sharedSerialAPIMetadata.ClearActiveRelayPeerId();
						(controllerData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata = SerialCommsManager.Instance.GetMetaDataForController(matchingBridgeController);
						SerialCommsManager.Instance.StopController(source);
						UpdateStatus(source, SerialControllerStatus.Resetting);
					}
					else
					{
						// No bridge matches, so the controller stays as it is, is marked
						// UnmatchedPeerState and gets no new outgoing commands.
						Utils.Log("Non matching peer state reported on : " + SerialCommsManager.Instance.GetMetaDataForController(source).Name, source, LogLevel.Warning);
						UpdateStatus(source, SerialControllerStatus.UnmatchedPeerState);
						source.RestrictNewOutgoingCommands();
					}
				}
			}
			Utils.Log("Modules complete for controller with name: " + SerialCommsManager.Instance.GetMetaDataForController(source).Name, source, LogLevel.Info);
			EventsManager.Instance.SendEvent(new UIEvent_ControllerModulesUpdated(source));
		});
	}

	/// <summary>
	/// A null MAC is ignored. The MAC is stored at once on the calling thread, before the UI event
	/// is queued. This means OnControllerModulesReported, when its queued delegate runs, can match
	/// against it.
	/// </summary>
	public void OnReceivedMACAddress(SerialController controller, byte[] macAddress)
	{
		if (macAddress != null)
		{
			// BitConverter writes hyphen-separated hex pairs and the hyphens become colons. For
			// example, bytes {0x0A, 0xFF} log as "0A:FF".
			Utils.Log("MAC address recieved for driver : " + SerialCommsManager.Instance.GetMetaDataForController(controller).Name + " " + BitConverter.ToString(macAddress).Replace("-", ":"), controller, LogLevel.Info);
			SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata.lastRecievedMACAddress = macAddress;
			serialTimeEvents.Enqueue(delegate
			{
				EventsManager.Instance.SendEvent(new UIEvent_ControllerMacAddressUpdated(controller));
			});
		}
	}

	/// <summary>
	/// Runs at once on the calling thread. The id is only stored when the peer's metadata is the
	/// relay-peer type; otherwise an error is logged and the registration is dropped.
	/// </summary>
	public void OnBridgeRegisteredRelayPeer(SerialController bridge, SerialController peer, int id)
	{
		SerialControllerMetaData controllerData = SerialCommsManager.Instance.GetMetaDataForController(peer);
		if (!(controllerData.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData))
		{
			Utils.Log("Recieved peer registreation on non-peer driver", bridge, LogLevel.Error);
			return;
		}
		controllerData.communicationTypeMetaData.sharedSerialAPIMetadata.SetActiveRelayPeerId(id);
	}

	public void OnEffectorSyncComplete(SerialController source, string identifier)
	{
		serialTimeEvents.Enqueue(delegate
		{
			// Line breaks are stripped before comparing, so "m7\r\n" matches an effector whose
			// serial identifier is "m7".
			string pivotIdentifier = identifier.Replace("\n", "").Replace("\r", "");
			foreach (IHardwareEffector effector in SerialCommsManager.Instance.GetMetaDataForController(source).Effectors)
			{
				// Both the identifier and the Motor type must match. A non-motor with the same
				// identifier is passed over and the search continues. The break stops at the first
				// motor that matches.
				if (effector.GetSerialIdentifier() == pivotIdentifier && effector is Motor)
				{
					(effector as Motor).SetSynchronized(synchronized: true);
					EventsManager.Instance.SendEvent(new UIEVent_MotorSynchronizationChanged(effector as Motor, isSynchronized: true));
					// The end-of-synchronization event is only sent when this motor is the single
					// selected item.
					if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() == (effector as Motor))
					{
						EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(effector as Motor));
					}
					break;
				}
			}
		});
	}

	/// <summary>
	/// The request string is passed unchanged to the shared handler during Update.
	/// </summary>
	public void OnIncomingRequest(SerialController source, string request)
	{
		serialTimeEvents.Enqueue(delegate
		{
			requestHandler.HandleRequest(request);
		});
	}

	/// <summary>
	/// Everything in this method is skipped when supressErrors is set. Otherwise the diagnostic
	/// logging below runs at once on the calling thread. The state changes are queued: first the
	/// motor reset, then one delegate chosen by exception type.
	/// </summary>
	public void OnError(SerialController controller, Exception error, bool isFatal)
	{
		if (!supressErrors)
		{
			serialTimeEvents.Enqueue(delegate
			{
				// Every Motor on the failing controller loses its synchronized state, whatever
				// kind of error occurred.
				foreach (ISerialEffector effector in controller.GetAllEffectors())
				{
					if (effector is Motor)
					{
						(effector as Motor).SetSynchronized(synchronized: false);
					}
				}
			});
			// Only SourceException is used from the capture, both for its message and for choosing
			// the branch below.
			ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(error);
			if (capture != null)
			{
				SerialControllerMetaData controllerMetaData = SerialCommsManager.Instance.GetMetaDataForController(controller);
				Utils.Log("error on controller with name: " + controllerMetaData.Name + ". " + capture.SourceException.Message, controller, LogLevel.Error);
				string portOutput = "";
				// Builds the port list with a trailing separator. Ports COM3 and COM4 give "COM3,
				// COM4, ".
				foreach (string port in SerialPortsUtility.GetAllPossiblePorts())
				{
					portOutput += port;
					portOutput += ", ";
				}
				Utils.Log("available ports: " + portOutput, controller, LogLevel.Error);
				Utils.Log("controller status: ", controller, LogLevel.Error);
				// Dumps the state of every controller. An exception from SanityCheckState is
				// caught and logged, so one bad controller does not cut the dump short.
				foreach (SerialController allController in SerialCommsManager.Instance.GetAllControllers())
				{
					try
					{
						allController.SanityCheckState();
					}
					catch (Exception exe)
					{
						Utils.Log(exe.Message);
					}
					// The port part is added only when Port is not empty. For example: "Arm is
					// Live and Open On Port COM3".
					Utils.Log(SerialCommsManager.Instance.GetMetaDataForController(allController).Name + " is " + (allController.IsLive ? "Live" : "Not Live") + " and " + (allController.IsPortOpen ? "Open" : "Closed") + ((allController.Port != string.Empty) ? (" On Port " + allController.Port) : string.Empty), controller, LogLevel.Error);
				}
				Utils.Log("error on controller with name: " + controllerMetaData.Name + ". " + capture.SourceException.Message, controller, LogLevel.Error);
				// Created here and captured by the queued delegates, which fill in bodyText before
				// the modal is shown.
				GenericModalData modalData = new GenericModalData("Hardware driver error", "");
				Exception exception = capture.SourceException;
				// The exception type picks one branch, checked in this order; the first match
				// wins.
				if (exception is HandshakeTimeoutException)
				{
					Utils.Log("handshake timeout on controller with name: " + controllerMetaData.Name, controller, LogLevel.Error);
					serialTimeEvents.Enqueue(delegate
					{
						// A relay peer whose secondary port last reported open gets a separate
						// timeout status. Every other controller gets the plain HandshakeTimedOut.
						if (controllerMetaData.IsRelayPeer() && controllerMetaData.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData && (controllerMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).lastSecondaryPortStatus == SerialControllerStatus.SecondaryPortOpened)
						{
							UpdateStatus(controller, SerialControllerStatus.HandshakeTimedOut_PeerSecondaryOpen);
						}
						else
						{
							UpdateStatus(controller, SerialControllerStatus.HandshakeTimedOut);
						}
					});
				}
				else if (exception is SerialDeviceException exe2)
				{
					serialTimeEvents.Enqueue(delegate
					{
						Utils.Log("Device serial exception on controller with name: " + controllerMetaData.Name, controller, LogLevel.Error);
						controllerMetaData.errorString = capture.SourceException.Message;
						// For a relay peer that has a bridge, the bridge is the one set not live.
						// It gets an error string naming the peer and the BridgeHasPeerError
						// status. Otherwise the failing controller itself is set not live.
						if (controllerMetaData.IsRelayPeer() && controllerMetaData.GetBridgeController() != null)
						{
							SerialCommsManager.Instance.SetControllerLive(controllerMetaData.GetBridgeController(), live: false);
							SerialCommsManager.Instance.GetMetaDataForController(controllerMetaData.GetBridgeController()).errorString = "Peer: " + controllerMetaData.Name + " reported error: " + capture.SourceException.Message + ".";
							UpdateStatus(controllerMetaData.GetBridgeController(), SerialControllerStatus.BridgeHasPeerError);
						}
						else
						{
							SerialCommsManager.Instance.SetControllerLive(controller, live: false);
						}
						// These are the defaults for a device error: status CantOpenPort, and the
						// modal counts as reportable.
						SerialControllerStatus statusToSet = SerialControllerStatus.CantOpenPort;
						bool deviceExceptionShouldBeReported = true;
						modalData.bodyText = "The hardware driver " + controllerMetaData.Name + " reported an error: ";
						// Message substrings are tested in this order and only the first match
						// adds text. A message containing both "Permission" and "Access is denied"
						// takes the "Permission" branch.
						if (exe2.Message.Contains("errNoEffectorOnPin"))
						{
							modalData.bodyText += "No registered effector on given pin. ";
						}
						else if (exe2.Message.Contains("errNoSpaceAvailable"))
						{
							modalData.bodyText += "The hardware driver reached the max number of allowed registered effectors. See Readme_BottangoArduinoDriver.pdf in the BottangoArduinoDriver folder for more info. ";
						}
						else if (exe2.Message.Contains("errNoRelay"))
						{
							modalData.bodyText += "No registered relay for the given ID. ";
						}
						else if (exe2.Message.Contains("errRelayCollision"))
						{
							modalData.bodyText += "Already registered relay for the given MAC address. ";
						}
						else if (exe2.Message.Contains("errCmdTooLong") || exe2.Message.Contains("errTooManyParams"))
						{
							modalData.bodyText += "The hardware driver received a faulty command. ";
						}
						else if (exe2.Message.Contains("errInvalidPin"))
						{
							modalData.bodyText += "The hardware driver attempted to register an effector with an invalid pin.\n\nNote: If you left a pin at the default 0 value on this effector, that is not a valid pin for this driver.";
						}
						else if (exe2.Message.Contains("Permission"))
						{
							modalData.bodyText += ". ";
						}
						else if (exe2.Message.Contains("errServoCollision"))
						{
							modalData.bodyText += "Already registered effector on given pin. ";
						}
						else if (exe2.Message.Contains("errMissingLibrary"))
						{
							modalData.bodyText += "The hardware driver has not enabled support for the required external library. See Readme_BottangoArduinoDriver.pdf in the BottangoArduinoDriver folder for instructions on how to enable. ";
						}
						else if (exe2.Message.Contains("Access is denied"))
						{
							// A busy port changes the status to PortIsBusy and marks the error as
							// not reportable.
							deviceExceptionShouldBeReported = false;
							statusToSet = SerialControllerStatus.PortIsBusy;
							modalData.bodyText += "The requested port: " + controllerMetaData.LastOpenedPort + " is currently busy.\n\nMake sure you don't have any other open serial applications (like a serial monitor).\nYou can also try unplugging and replugging in your device.";
						}
						else
						{
							// Unrecognised messages are shown verbatim but are also marked not
							// reportable.
							deviceExceptionShouldBeReported = false;
							modalData.bodyText += exe2.Message + ".";
						}
						if (controllerMetaData.IsRelayPeer() && controllerMetaData.GetBridgeController() != null)
						{
							modalData.bodyText += "The hardware driver's bridge has been set to not live.";
						}
						else
						{
							modalData.bodyText += "The hardware driver has been set to not live.";
						}
						// The status is set on the failing controller even when its bridge was the
						// one set not live.
						UpdateStatus(controller, statusToSet);
						// The modal is shown unless the project is a Bolt project and the error is
						// marked not reportable. With BoltProject true, "Access is denied" shows
						// no modal; with BoltProject false, every device error shows one.
						if (!ProjectDefaults.Instance.BoltProject || (ProjectDefaults.Instance.BoltProject & deviceExceptionShouldBeReported))
						{
							EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
						}
					});
				}
				else if (exception is CommandUndeliverableException)
				{
					Utils.Log("Command Undeliverable exception on controller with name: " + controllerMetaData.Name, controller, LogLevel.Error);
					serialTimeEvents.Enqueue(delegate
					{
						// Uses the same bridge-or-self not-live rule as device errors. The status
						// is always CommandUndelivered and the modal is always shown.
						if (controllerMetaData.IsRelayPeer() && controllerMetaData.GetBridgeController() != null)
						{
							SerialCommsManager.Instance.SetControllerLive(controllerMetaData.GetBridgeController(), live: false);
							SerialCommsManager.Instance.GetMetaDataForController(controllerMetaData.GetBridgeController()).errorString = "Peer: " + controllerMetaData.Name + " reported error: " + capture.SourceException.Message + ". Command not recieved";
							UpdateStatus(controllerMetaData.GetBridgeController(), SerialControllerStatus.BridgeHasPeerError);
						}
						else
						{
							SerialCommsManager.Instance.SetControllerLive(controller, live: false);
						}
						controllerMetaData.errorString = capture.SourceException.Message;
						UpdateStatus(controller, SerialControllerStatus.CommandUndelivered);
						modalData.bodyText = "The hardware driver " + controllerMetaData.Name + " reported an error: Command not recieved.";
						if (controllerMetaData.IsRelayPeer() && controllerMetaData.GetBridgeController() != null)
						{
							modalData.bodyText += " The hardware driver's bridge has been set to not live.";
						}
						else
						{
							modalData.bodyText += " The hardware driver has been set to not live.";
						}
						EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
					});
				}
				else if (exception is ThreadInterruptedException)
				{
					// A thread interrupt stops the controller and sets ControllerNotLive. No error
					// string is stored and no modal is shown.
					Utils.Log("Thread interrupt exception on controller with name: " + controllerMetaData.Name, controller, LogLevel.Error);
					serialTimeEvents.Enqueue(delegate
					{
						SerialCommsManager.Instance.StopController(controller);
						UpdateStatus(controller, SerialControllerStatus.ControllerNotLive);
					});
				}
				else
				{
					// Any other exception uses the bridge-or-self not-live rule, sets MiscError
					// and shows the raw exception message in the modal.
					Utils.Log("Unhandled exception on controller with name: " + controllerMetaData.Name, controller, LogLevel.Error);
					serialTimeEvents.Enqueue(delegate
					{
						if (controllerMetaData.IsRelayPeer() && controllerMetaData.GetBridgeController() != null)
						{
							SerialCommsManager.Instance.SetControllerLive(controllerMetaData.GetBridgeController(), live: false);
							SerialCommsManager.Instance.GetMetaDataForController(controllerMetaData.GetBridgeController()).errorString = "Peer: " + controllerMetaData.Name + " reported error: " + capture.SourceException.Message + ". Unhandled Exception";
							UpdateStatus(controllerMetaData.GetBridgeController(), SerialControllerStatus.BridgeHasPeerError);
						}
						else
						{
							SerialCommsManager.Instance.SetControllerLive(controller, live: false);
						}
						controllerMetaData.errorString = capture.SourceException.Message;
						UpdateStatus(controller, SerialControllerStatus.MiscError);
						modalData.bodyText = "The hardware driver " + controllerMetaData.Name + " reported an error: " + capture.SourceException.Message;
						if (controllerMetaData.IsRelayPeer() && controllerMetaData.GetBridgeController() != null)
						{
							modalData.bodyText += ". The hardware driver's bridge has been set to not live.";
						}
						else
						{
							modalData.bodyText += ". The hardware driver has been set to not live.";
						}
						EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
					});
				}
			}
		}
	}

	/// <summary>
	/// Logs at once. The queued part stops the controller first, and only then may it rewrite the
	/// communication type.
	/// </summary>
	public void OnReboot(SerialController source)
	{
		Utils.Log("Reset occured on controller with name: " + SerialCommsManager.Instance.GetMetaDataForController(source).Name, source, LogLevel.Warning);
		serialTimeEvents.Enqueue(delegate
		{
			SerialCommsManager.Instance.StopController(source);
			SerialControllerMetaData controller = SerialCommsManager.Instance.GetMetaDataForController(source);
			// When the reboot-time switch flag is set, the controller becomes plain Serial with no
			// effectors. The flag is cleared so later reboots leave the type alone. This flag is
			// separate from switchControllerToUSBSerialOnReboot, which OnControllerModulesReported
			// checks.
			if (controller.communicationTypeMetaData.sharedSerialAPIMetadata != null && controller.communicationTypeMetaData.sharedSerialAPIMetadata.switchMetadataToUSBSerialOnReboot)
			{
				controller.SetCommunicationType(SerialCommunicationType.Serial, registerCommandState: false, new List<IHardwareEffector>());
				controller.communicationTypeMetaData.sharedSerialAPIMetadata.switchMetadataToUSBSerialOnReboot = false;
				EventsManager.Instance.SendEvent(new UIEvent_DriverConnectionTypeChanged(source));
			}
			UpdateStatus(source, SerialControllerStatus.Resetting);
		});
	}

	public void OnLostPeer(SerialController source, string response)
	{
		// The response must hold at least two comma-separated fields, and the second must be the
		// peer id as an integer. For example, "lost,3" looks up child 3. A null or empty response,
		// a missing field, a non-integer id or an unknown child is ignored without logging.
		if (response == null || response == string.Empty)
		{
			return;
		}
		string[] parts = response.Split(',');
		if (parts.Length < 2)
		{
			return;
		}
		int identifier = 0;
		if (int.TryParse(parts[1], out identifier))
		{
			// The peer and its bridge are looked up at once on the calling thread. Only the state
			// changes are queued.
			SerialController foundPeer = source.GetChildControllerForIdentifier(identifier);
			if (foundPeer != null)
			{
				SerialControllerMetaData peerData = SerialCommsManager.Instance.GetMetaDataForController(foundPeer);
				SerialController bridge = peerData.GetBridgeController();
				Utils.Log("Lost peer occured on controller with name: " + SerialCommsManager.Instance.GetMetaDataForController(foundPeer).Name, source, LogLevel.Warning);
				if (bridge != null)
				{
					SerialControllerMetaData bridgeData = SerialCommsManager.Instance.GetMetaDataForController(bridge);
					// In the queue, the bridge is set not live and marked BridgeHasPeerError
					// before the lost peer is stopped and marked PeerWasLost.
					serialTimeEvents.Enqueue(delegate
					{
						Utils.Log("Stopping owning bridge (" + bridgeData.Name + ") controller of " + peerData.Name);
						SerialCommsManager.Instance.SetControllerLive(bridge, live: false);
						SerialCommsManager.Instance.GetMetaDataForController(bridge).errorString = "Lost peer: " + peerData.Name;
						UpdateStatus(bridge, SerialControllerStatus.BridgeHasPeerError);
						SerialCommsManager.Instance.StopController(foundPeer);
						UpdateStatus(foundPeer, SerialControllerStatus.PeerWasLost);
					});
				}
				else
				{
					// Without a bridge, nothing is stopped and no status changes; only this error
					// is logged.
					Utils.Log("ERR: Cannot find bridge for peer!", LogLevel.Error);
				}
			}
		}
	}

	/// <summary>
	/// The position is logged at once, and the effector part receives it during Update.
	/// </summary>
	public void OnHardwareEffectorSignalReported(EffectorPart effectorPart, int position)
	{
		Utils.Log("effector signal reported: " + effectorPart.Name + " " + position, effectorPart.serialController, LogLevel.Info);
		serialTimeEvents.Enqueue(delegate
		{
			effectorPart.OnHardwareSignalReported(position);
		});
	}

	/// <summary>
	/// The port name is passed on so the manager can finish handling a stopped controller during
	/// Update.
	/// </summary>
	public void OnControllerStopped(SerialController source, string portName)
	{
		serialTimeEvents.Enqueue(delegate
		{
			SerialCommsManager.Instance.HandleControllerFullyStopped(source, portName);
		});
	}

	/// <summary>
	/// Log output is relayed through the queue, so LogManager is only called from Update.
	/// </summary>
	public void OnLog(string msg, long timeInMS, SerialController context, LogLevel logLevel)
	{
		serialTimeEvents.Enqueue(delegate
		{
			LogManager.Instance.Log(msg, timeInMS, context, logLevel);
		});
	}

	public void OnLog(LogMessage logMessage)
	{
		serialTimeEvents.Enqueue(delegate
		{
			LogManager.Instance.Log(logMessage);
		});
	}

	/// <summary>
	/// Only relay-peer metadata records the status. For a peer that finds its port by UID, the
	/// manager is told the UID search failed. The UI event is sent for every controller type.
	/// </summary>
	public void OnSecondarySerialPortDiscorveryError(SerialController controller, string portName, SerialControllerStatus status)
	{
		serialTimeEvents.Enqueue(delegate
		{
			if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData)
			{
				SerialCommunicationType_RelayPeer_MetaData metaData = SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData;
				metaData.lastSecondaryPortStatus = status;
				if (metaData.portConnectionMetaData.portStrategy == USBPortConnectionMetaData.PortStrategy.UID)
				{
					SerialCommsManager.Instance.HandleSecondaryPortSearchingForUIDFailed(controller);
				}
			}
			EventsManager.Instance.SendEvent(new UIEvent_SecondarySerialPortStatusChanged(controller, portName, status));
		});
	}

	/// <summary>
	/// Records SecondaryPortOpened and the port name. OnError's handshake-timeout branch checks
	/// that status. A peer using the UID strategy also reports the UID search as successful.
	/// </summary>
	public void OnSecondarySerialSuccessfulyOpened(SerialController controller, string portName)
	{
		serialTimeEvents.Enqueue(delegate
		{
			if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData)
			{
				SerialCommunicationType_RelayPeer_MetaData metaData = SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData;
				metaData.lastSecondaryPortStatus = SerialControllerStatus.SecondaryPortOpened;
				metaData.lastSecondarySerialPort = portName;
				if (metaData.portConnectionMetaData.portStrategy == USBPortConnectionMetaData.PortStrategy.UID)
				{
					SerialCommsManager.Instance.HandleSecondaryPortSearchingForUIDSuccess(controller);
				}
			}
			EventsManager.Instance.SendEvent(new UIEvent_SecondarySerialPortStatusChanged(controller, portName, SerialControllerStatus.SecondaryPortOpened));
		});
	}

	/// <summary>
	/// A relay peer's last secondary status becomes CantOpenPort. The exception is not logged or
	/// stored.
	/// </summary>
	public void OnSecondarySerialOpenError(SerialController controller, string port, Exception exe)
	{
		serialTimeEvents.Enqueue(delegate
		{
			if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData)
			{
				(SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).lastSecondaryPortStatus = SerialControllerStatus.CantOpenPort;
			}
			EventsManager.Instance.SendEvent(new UIEvent_SecondarySerialPortStatusChanged(controller, port, SerialControllerStatus.CantOpenPort));
		});
	}

	/// <summary>
	/// A relay peer's last secondary status becomes MiscError. The exception is not logged or
	/// stored.
	/// </summary>
	public void OnSecondarySerialReadWriteError(SerialController controller, string port, Exception exc)
	{
		serialTimeEvents.Enqueue(delegate
		{
			if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData)
			{
				(SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).lastSecondaryPortStatus = SerialControllerStatus.MiscError;
			}
			EventsManager.Instance.SendEvent(new UIEvent_SecondarySerialPortStatusChanged(controller, port, SerialControllerStatus.MiscError));
		});
	}

	/// <summary>
	/// Only raises the UI event. Unlike the other secondary-port callbacks, it leaves
	/// lastSecondaryPortStatus unchanged.
	/// </summary>
	public void OnSecondarySerialClosed(SerialController controller, string port)
	{
		serialTimeEvents.Enqueue(delegate
		{
			EventsManager.Instance.SendEvent(new UIEvent_SecondarySerialPortStatusChanged(controller, port, SerialControllerStatus.SecondaryPortClosed));
		});
	}

	/// <summary>
	/// The reported audio status is applied to the media effector during Update.
	/// </summary>
	public void OnReceivedAudioEffectorStatus(BotMediaEffector mediaEffector, I2SExportedAudioStatus audioStatus)
	{
		serialTimeEvents.Enqueue(delegate
		{
			mediaEffector.UpdateI2SExportedAudioStatus(audioStatus);
		});
	}

	/// <summary>
	/// Switches the controller to USB serial only when the config-switch flag is set. This method
	/// does not clear the flag, and nothing happens when it is unset.
	/// </summary>
	public void OnConfigurationChangeComplete(SerialController controller)
	{
		serialTimeEvents.Enqueue(delegate
		{
			SerialControllerMetaData controllerData = SerialCommsManager.Instance.GetMetaDataForController(controller);
			if (controllerData.communicationTypeMetaData.sharedSerialAPIMetadata != null && controllerData.communicationTypeMetaData.sharedSerialAPIMetadata.switchControllerToUSBSerialOnConfigSwitchComplete)
			{
				SerialControllerCommunicationSwitcherUtil switcherUtil = new SerialControllerCommunicationSwitcherUtil(null);
				switcherUtil.SetUSB(controller);
			}
		});
	}
}
