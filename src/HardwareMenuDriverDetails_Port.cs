/*
 * Drives the port and connection part of a driver details panel for one selected serial
 * controller. Configure stores the controller and the metadata fetched from SerialCommsManager,
 * then Draw hides every sub-panel and turns back on only those that fit the controller's
 * communication type and USB port strategy, with a separate path for Bolt projects. The UI
 * handlers edit that metadata (port strategy, manual port, wireless bridge, secondary port), often
 * stop the controller, and redraw. Manual port and bridge selection are two-click flows: a flag
 * tracks them, and a callback sent inside an event closes them. EventsManager events redraw the
 * panel only when they concern the selected controller.
 */
using CalveVan;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;

/// <summary>
/// Registers with EventsManager in Awake and unregisters in OnDestroy, so it receives events for
/// the object's whole lifetime, not only while enabled.
/// </summary>
public class HardwareMenuDriverDetails_Port : MonoBehaviour, IHardwareMenuDriverDetailsSection, IEventResponder {

		#region Editor Variables

		/// <summary>
		/// Holds the non-Bolt USB strategy toggles; for Bolt projects UpdateUSBPortSelectionDraw
		/// hides it and shows usbStrategyParent_Bolt instead.
		/// </summary>
		[SerializeField]
		private GameObject usbStrategyParent = null;
		[SerializeField]
		private GameObject usbStrategyParent_Bolt = null;
		[SerializeField]
		private GameObject searchConnectParent = null;
		
		[SerializeField]
		private GameObject networkPortParent = null;
		
		[SerializeField]
		private GameObject selectedPortParent = null;
		[SerializeField]
		private GameObject serverIPParent = null;

		[SerializeField]
		private GameObject uniqueIDParent = null;
		
		[SerializeField]
		private GameObject macAddressParent = null;


		
		[SerializeField]
		private GameObject bridgeParent = null;
		[SerializeField]
		private GameObject peerBackupLabel = null;
		[SerializeField]
		private GameObject peerBackupStatus = null;
		[SerializeField]
		private GameObject lastSuccessfulPortParent = null;

		[SerializeField]
		private StudioStringInputField queryInput;
		[SerializeField]
		private TextMeshProUGUI lastPortText;
		[SerializeField]
		private StudioIntInputField networkPort;
		[SerializeField]
		private TextMeshProUGUI selectedPortText;
		[SerializeField]
		private TextMeshProUGUI serverIPText;

		[SerializeField]
		private JalveVioToggleGroup usbToggleGroup;
		[SerializeField]
		private JalveVioToggleGroup usbToggleGroup_bolt;

		[SerializeField]
		private TextMeshProUGUI uniqueIDText;
		[SerializeField]
		private TextMeshProUGUI macAddressText;

		[SerializeField]
		private TextMeshProUGUI bridgeNameText;
		[SerializeField]
		private TextMeshProUGUI peerBackupStatusText;
		[SerializeField]
		private ControllerStatusIndicator peerBackupStatusIndicator; 

		[SerializeField]
		private GameObject selectPortButtonParent;
		[SerializeField]
		private GameObject selectBridgeButtonParent;

		[SerializeField]
		private GameObject portButtonLocatorParent_Header;
		[SerializeField]
		private GameObject portButtonLocatorParent_Peer;
		[SerializeField]
		private TextMeshProUGUI selectPortButtonText;
		[SerializeField]
		private TextMeshProUGUI selecBridgeButtonText;

		
		[SerializeField]
		private JalveVioToggle secondaryPortEnabledToggle;

		#endregion

		// private data
		private SerialControllerMetaData selectedMetaData;
		/// <summary>
		/// Set by Configure; every draw and handler reads selectedController and selectedMetaData,
		/// so Configure must run before any of them.
		/// </summary>
		private SerialController selectedController;
		/// <summary>
		/// Status seen at the last Draw; null means nothing has been drawn yet, so the next Draw
		/// runs even when not forced.
		/// </summary>
		private SerialControllerStatus? lastSelectedControllerStatus;
		private Dictionary<int, SerialController> controllerParentMapping = new Dictionary<int, SerialController>();

		// the 'is scanning for port' and 'is scanning for wirelessbridge' states
		private bool portIndicationInProgress = false;
		/// <summary>
		/// True between the first and second click of the bridge select button; Draw reads it to
		/// choose the bridge button label.
		/// </summary>
		private bool bridgeIndicationInProgress = false;
		
		#region MonoBehavior

		public void Awake() {
			EventsManager.Instance.RegisterResponder(this, true);
		}

		public void OnDestroy() {
			// Skips unregistering when EventsManager.Instance is already null at destroy time.
			if (EventsManager.Instance != null) {
				EventsManager.Instance.RegisterResponder(this, false);
			}
		}
		#endregion

		// on setup, write out the current controller and then draw it
		public void Configure(SerialController selectedController) {
			this.selectedController = selectedController;
			selectedMetaData = SerialCommsManager.Instance.GetMetaDataForController(selectedController);
			// Clearing the cached status makes sure a newly configured controller is never skipped
			// by the status check in Draw.
			lastSelectedControllerStatus = null;
			// check and configure geometry
			if (ProjectDefaults.Instance.BoltProject) {
				usbToggleGroup_bolt.Configure();
			} else {
				usbToggleGroup.Configure();
			}
			Draw(true, true);
		}

		// on pause and resume, change the paused state on child controls
		public void Pause() {
			// Pausing is passed on to the two editable fields; the other widgets here are labels
			// and buttons.
			queryInput.paused = true;
			networkPort.paused = true;
		}

		public void Resume() {
			queryInput.paused = false;
			networkPort.paused = false;
		}

	// draw the relevant parts of the controller - if force is false and last drawn state matches current draw, do nothing
	public void Draw(bool animated, bool force) {
		// Example: if the last draw saw Connected and the status is still Connected, a non-forced
		// Draw returns at once; a forced Draw or a changed status redraws.
		if (!force && lastSelectedControllerStatus.HasValue && selectedMetaData.Status == lastSelectedControllerStatus.Value) {
			return;
		}
		lastSelectedControllerStatus = selectedMetaData.Status;

		// Copied into a local so the bridge-waiting case below can be shown as Relay without
		// changing the stored metadata.
		SerialCommunicationType communicationType = selectedMetaData.communicationType;

		// turn off ALL the things
		selectPortButtonParent.SetActive(false);
		searchConnectParent.SetActive(false);
		networkPortParent.SetActive(false);
		selectedPortParent.SetActive(false);
		serverIPParent.SetActive(false);
		usbStrategyParent.SetActive(false);
		uniqueIDParent.SetActive(false);
		macAddressParent.SetActive(false);
		bridgeParent.SetActive(false);
		peerBackupLabel.SetActive(false);
		selectBridgeButtonParent.SetActive(false);
		peerBackupStatus.SetActive(false);
		secondaryPortEnabledToggle.gameObject.SetActive(false);

		// if the controller is supposed to be a peer, but is still waiting on its bridge, show it as a relay peer anyway to get them to link one up
		if (communicationType == SerialCommunicationType.Serial && selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition) {
			communicationType = SerialCommunicationType.Relay;
		}

		// draw each category (it's one of these)
		switch (communicationType) {
			case SerialCommunicationType.Serial:

				
				// Serial: USB port controls, plus the MAC address outside Bolt projects.
				UpdateUSBPortSelectionDraw(animated);
				if (!ProjectDefaults.Instance.BoltProject) {
					UpdateMacAddress();
				}
				lastPortText.text = selectedMetaData.LastSuccessfulPort;
				break;

			case SerialCommunicationType.NetworkedSockets:

				networkPortParent.SetActive(true);

				// The getter and setter closures below capture this metadata, so edits in the
				// field write straight into networkedMetadata.networkPort.
				SerialCommunicationType_Networked_MetaData networkedMetadata = selectedMetaData.communicationTypeMetaData as SerialCommunicationType_Networked_MetaData;

				// Clear runs before Configure on each draw, so the field is bound again to the
				// current metadata every time.
				networkPort.Clear();
				// Unlike the search query field further down, no command state is supplied here:
				// the factory returns null and the fill action is empty.
				networkPort.Configure(
					() => {
						return networkedMetadata.networkPort;
					},
					x => {
						networkedMetadata.networkPort = x;
					},
					() => { return null; },
					(cs, x) => { }
				);

				
				serverIPParent.SetActive(true);
				try {
					NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
					bool didWrite = false;
					foreach (NetworkInterface ni in networkInterfaces) {
						if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback) {
							foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses) {
								if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip.Address) && !didWrite) { 
									serverIPText.text = ip.Address.ToString();
									didWrite = true;
								}
							}
						}
					}
					// "..." stands in when no address qualifies and, below, when reading the
					// interfaces throws.
					if (!didWrite) {
						serverIPText.text = "...";
					}
				} catch {
					serverIPText.text = "...";
				}

				break;

			case SerialCommunicationType.Dynamixel:

				SerialCommunicationType_Dynamixel_MetaData dynamixel_MetaData = selectedMetaData.communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData;

				selectPortButtonParent.SetActive(true);

				selectedPortParent.SetActive(true);
				// An empty desiredPort is shown as "None".
				selectedPortText.text = dynamixel_MetaData.desiredPort == string.Empty ? "None" : dynamixel_MetaData.desiredPort;
				break;

			case SerialCommunicationType.Relay:
				// Relay peers get the USB section (hidden inside the method when the secondary
				// port is off), the MAC address, the bridge name and the backup logging controls.
				UpdateUSBPortSelectionDraw(animated);
				UpdateMacAddress();

				bridgeParent.SetActive(true);
				if (selectedMetaData.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData && (selectedMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata != null) {
					bridgeNameText.text = (selectedMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata.Name;
				} else {
					bridgeNameText.text = "No Wireless Bridge Selected";
				}
				lastPortText.text = selectedMetaData.LastSuccessfulPort;

				peerBackupLabel.SetActive(true);

				// Stays false when the metadata is not relay peer metadata, for example a serial
				// controller shown as Relay while it waits on its bridge.
				bool enabled = false;
				if (selectedMetaData.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData) {
					enabled = (selectedMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).secondaryPortEnabled;
				}
				secondaryPortEnabledToggle.gameObject.SetActive(true);
				secondaryPortEnabledToggle.SetState(enabled, false);

				// The bridge can only be picked while this controller's port is open.
				selectBridgeButtonParent.SetActive(selectedController.IsPortOpen);
				if (bridgeIndicationInProgress) {
					selecBridgeButtonText.text = "Cancel";
				} else {
					selecBridgeButtonText.text = "Select Wireless Bridge";
				}

				// The backup logging status needs relay peer metadata, an open and live
				// controller, and the secondary port enabled; otherwise it stays hidden.
				if (selectedMetaData.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData && selectedController.IsPortOpen && selectedController.IsLive) {
					peerBackupStatus.SetActive(true);
					if (enabled) {
						peerBackupStatus.SetActive(true);
						peerBackupStatusIndicator.Configure(selectedController, true);
						peerBackupStatusText.text = "<color=#E09236>Logging </color>" + DriverStatusDescriptionUtil.GetDriverStatus(selectedController, true);
					} else {
						peerBackupStatus.SetActive(false);
					}
					
				}
				break;
		}

	}

		// draw out the contents relevant to USB port connection
		private void UpdateUSBPortSelectionDraw(bool animated) {

			// Hides the USB strategy and last port rows for a relay peer whose secondary port is
			// off, or for any controller still waiting on its bridge; the early return also keeps
			// the unique ID row hidden.
			if (
				(selectedMetaData.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData && !(selectedMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).secondaryPortEnabled)
				||
				selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition
			) {
				usbStrategyParent.SetActive(false);
				lastSuccessfulPortParent.SetActive(false);
				return;
			}

			usbStrategyParent.SetActive(true);
			lastSuccessfulPortParent.SetActive(true);
			USBPortConnectionMetaData portConnectionData = selectedMetaData.communicationTypeMetaData.portConnectionMetaData;

			// Bolt maps Select to toggle 0 and FirstAvailable to toggle 1, always hides the unique
			// ID row, and returns before the non-Bolt code.
			if (ProjectDefaults.Instance.BoltProject) { //INICIA ALTERACAO BOLT HARDCODED
				usbStrategyParent.SetActive(false);
				usbStrategyParent_Bolt.SetActive(true);
				switch (portConnectionData.portStrategy) {
					case USBPortConnectionMetaData.PortStrategy.Select:
						usbToggleGroup_bolt.SetSelectedToggle(0, animated);
						selectPortButtonParent.SetActive(true);
						searchConnectParent.SetActive(false);
						selectedPortParent.SetActive(true);
						selectedPortText.text = portConnectionData.SearchExactPath == string.Empty ? "None" : portConnectionData.SearchExactPath;
						break;
					case USBPortConnectionMetaData.PortStrategy.FirstAvailable:
						usbToggleGroup_bolt.SetSelectedToggle(1, animated);
						selectPortButtonParent.SetActive(false);
						searchConnectParent.SetActive(false);
						selectedPortParent.SetActive(false);
						selectedPortText.text = portConnectionData.SearchExactPath == string.Empty ? "None" : portConnectionData.SearchExactPath;
						break;
				}
				uniqueIDParent.SetActive(false);
				return;
			} // TERMINA ALTERACAO BOLT HARDCODED

			usbStrategyParent.SetActive(true);
			switch (portConnectionData.portStrategy) {
				case USBPortConnectionMetaData.PortStrategy.Select:
					usbToggleGroup.SetSelectedToggle(0, animated);

					selectPortButtonParent.SetActive(true);
					// Peers, and controllers waiting on a bridge, get the button under the peer
					// locator with the logging label; all others get it in the header.
					if (selectedMetaData.IsRelayPeer() || (
						selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata != null && selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.peerWaitingOnBridgeToTransition
					)) {
						// Reparenting and zeroing localPosition puts the button at the locator's
						// origin.
						selectPortButtonParent.transform.SetParent(portButtonLocatorParent_Peer.transform);
						selectPortButtonParent.transform.localPosition = Vector3.zero;
						// The label is left alone during an indication so the "Cancel" text from
						// HandleManualPortSelect stays.
						if (!portIndicationInProgress) {
							selectPortButtonText.text = "Select Logging Port";
						}
					} else {
						selectPortButtonParent.transform.SetParent(portButtonLocatorParent_Header.transform);
						selectPortButtonParent.transform.localPosition = Vector3.zero;
						if (!portIndicationInProgress) {
							selectPortButtonText.text = "Select Port";
						}
					}
					searchConnectParent.SetActive(false);
					
					selectedPortParent.SetActive(true);
					selectedPortText.text = portConnectionData.SearchExactPath == string.Empty ? "None" : portConnectionData.SearchExactPath;
                   


					break;
				case USBPortConnectionMetaData.PortStrategy.Search:
					// The toggle indexes 0, 1 and 2 match the mapping in HandleToggleGroupChanged
					// for non-Bolt projects.
					usbToggleGroup.SetSelectedToggle(1, animated);

					selectPortButtonParent.SetActive(false);
					searchConnectParent.SetActive(true);
					selectedPortParent.SetActive(false);
					queryInput.Clear();
					queryInput.Configure(
						() => {
							return portConnectionData.SearchQuery;
						},
						x => {
							// Autoconnect is paused while the query is being edited; the equality
							// check avoids writing the same query back.
							selectedMetaData.AutoconnectPaused = true;
							if (portConnectionData.SearchQuery != x) {
								portConnectionData.SearchQuery = x;
							}
						},
						() => {
							// Builds the command state; the next lambda fills its newQuery with
							// the entered text.
							return new ControllerSearchQueryChangedCommandState(selectedController);
						},
						(x, s) => {
							(x as ControllerSearchQueryChangedCommandState).newQuery = s;
						}
					);
					// When editing ends, autoconnect resumes and the controller is stopped.
					queryInput.OnFocusEnd += () => {
						selectedMetaData.AutoconnectPaused = false;
						SerialCommsManager.Instance.StopController(selectedController);
					};

					break;
				case USBPortConnectionMetaData.PortStrategy.UID:
					usbToggleGroup.SetSelectedToggle(2, animated);
					selectPortButtonParent.SetActive(false);
					searchConnectParent.SetActive(false);
					selectedPortParent.SetActive(false);
					break;
			}

			// Non-Bolt strategies always show the unique ID. BitConverter gives hyphen-separated
			// hex, so bytes 0x1A,0x2B read "1A-2B". With no ID, a Connected controller shows "No
			// ID Reported" and any other status shows "---".
			uniqueIDParent.SetActive(true);
			if (portConnectionData.SearchUID != null) {
				uniqueIDText.text = BitConverter.ToString(portConnectionData.SearchUID);
			} else {
				if (selectedMetaData.Status == SerialControllerStatus.Connected) {
					uniqueIDText.text = "<i>No ID Reported</i>";
				} else {
					uniqueIDText.text = "---";
				}
			}
			
		}

		// draw out the mac address, from the metadata
		private void UpdateMacAddress() {
			// Shown only when MAC bytes exist, otherwise the row stays hidden from Draw's reset;
			// hyphens become colons, so 0xAA,0x0B reads "AA:0B".
			if (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.lastRecievedMACAddress != null) {
				macAddressParent.SetActive(true);
				macAddressText.text = BitConverter.ToString(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.lastRecievedMACAddress).Replace("-", ":");
			}
		}

		// handle the USB port selection being changed by the UI
		public void HandleToggleGroupChanged(int index) {
			// Example: index 1 sets FirstAvailable in Bolt projects and Search otherwise; an index
			// with no case leaves the strategy as it was, but the stop, undo and redraw below
			// still run.
			USBPortConnectionMetaData portData = selectedMetaData.communicationTypeMetaData.portConnectionMetaData;
			if (portData == null) {
				Debug.LogError("Cannot set port strategy, missing metadata");
				return;
			}

			// Created before the strategy changes; newPortStrategy is filled in after the switch.
			ControllerSearchTypeChangedCommandState cs = new ControllerSearchTypeChangedCommandState(selectedController);

			if (ProjectDefaults.Instance.BoltProject) {
				switch(index) {
					case 0:
						portData.portStrategy = USBPortConnectionMetaData.PortStrategy.Select;
						break;
					case 1:
						portData.portStrategy = USBPortConnectionMetaData.PortStrategy.FirstAvailable;
						break;
				}
			} else {
				switch (index) {
					case 0:
						portData.portStrategy = USBPortConnectionMetaData.PortStrategy.Select;
						break;
					case 1:
						portData.portStrategy = USBPortConnectionMetaData.PortStrategy.Search;
						break;
					case 2:
						portData.portStrategy = USBPortConnectionMetaData.PortStrategy.UID;
						break;
				}
			}
			cs.newPortStrategy = portData.portStrategy;

			// The controller is stopped, the change is recorded on the undo stack, and a forced
			// redraw follows because the status may not change.
			SerialCommsManager.Instance.StopController(selectedController);
			StudioUndo.Instance.RegisterCommandState(cs);
			Draw(true, true);
		}

		// when port selection is clicked, toggle the indication in progress to illumenante available ports
		public void HandleManualPortSelect() {
			// The first click starts an indication and the second cancels it. Each start clears
			// the stored port, sets the label to "Cancel", and sends a callback that ends the
			// indication, stores the picked port name and resets the label and flag.
			if (!portIndicationInProgress) {

				USBPortConnectionMetaData portData = null;
				switch(selectedMetaData.communicationType) {
					// Networked sockets have no port to pick, so the flag stays false.
					case SerialCommunicationType.NetworkedSockets:
						break;
					case SerialCommunicationType.Serial:
						portData = selectedMetaData.communicationTypeMetaData.portConnectionMetaData;
						if (portData == null) {
							Debug.LogError("Cannot set direct port, missing metadata");
							return;
						}
						portData.SearchExactPath = string.Empty;
						SerialCommsManager.Instance.StopController(selectedController);
						selectPortButtonText.text = "Cancel";
						EventsManager.Instance.SendEvent(new UIEvent_PortIndicationBegun(delegate (string portName) {
							EventsManager.Instance.SendEvent(new UIEvent_PortIndicationEnd());
							portData.SearchExactPath = portName;
							selectPortButtonText.text = "Select Port";
							portIndicationInProgress = false;
							selectedPortText.text = portData.SearchExactPath == string.Empty ? "None" : portData.SearchExactPath;
						}));
						portIndicationInProgress = true;
						break;
					// Same as Serial, but the controller is not stopped and the restored label is
					// the logging one.
					case SerialCommunicationType.Relay:
						portData = selectedMetaData.communicationTypeMetaData.portConnectionMetaData;
						if (portData == null) {
							Debug.LogError("Cannot set direct port, missing metadata");
							return;
						}
						portData.SearchExactPath = string.Empty;
						selectPortButtonText.text = "Cancel";
						EventsManager.Instance.SendEvent(new UIEvent_PortIndicationBegun(delegate (string portName) {
							EventsManager.Instance.SendEvent(new UIEvent_PortIndicationEnd());
							portData.SearchExactPath = portName;							
							selectPortButtonText.text = "Select Logging Port";
							portIndicationInProgress = false;
							selectedPortText.text = portData.SearchExactPath == string.Empty ? "None" : portData.SearchExactPath;
						}));
						portIndicationInProgress = true;
						break;
					// Dynamixel stores the picked port in desiredPort instead of the USB port
					// metadata.
					case SerialCommunicationType.Dynamixel:
						SerialCommunicationType_Dynamixel_MetaData dynamixel_MetaData = selectedMetaData.communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData;

						dynamixel_MetaData.desiredPort = string.Empty;
						SerialCommsManager.Instance.StopController(selectedController);
						selectPortButtonText.text = "Cancel";
						EventsManager.Instance.SendEvent(new UIEvent_PortIndicationBegun(delegate (string portName) {
							EventsManager.Instance.SendEvent(new UIEvent_PortIndicationEnd());
							dynamixel_MetaData.desiredPort = portName;
							selectPortButtonText.text = "Select Port";
							portIndicationInProgress = false;
							selectedPortText.text = dynamixel_MetaData.desiredPort == string.Empty ? "None" : dynamixel_MetaData.desiredPort;
						}));
						portIndicationInProgress = true;
						break;
				}
			} else {
				// On cancel, the port cleared when the indication started stays empty; only the
				// label and the flag are restored.
				EventsManager.Instance.SendEvent(new UIEvent_PortIndicationEnd());
				if (selectedMetaData.IsRelayPeer()) {
					selectPortButtonText.text = "Select Logging Port";
				} else {
					selectPortButtonText.text = "Select Port";
				}
				portIndicationInProgress = false;
			}
		}

		/// <summary>
		/// The callback links the chosen controller as bridge through FinalizeSetPeer only when it
		/// differs from the current bridge, then ends the indication and redraws; the redraw after
		/// setting the flag turns the button text to "Cancel".
		/// </summary>
		public void HandleStartBridgeSelect() {
			if (!bridgeIndicationInProgress) {
				EventsManager.Instance.SendEvent(new UIEvent_BridgeIndicationBegun(selectedController, delegate (SerialController controller) {
					if (selectedMetaData.GetBridgeController() != controller) {
						SerialControllerCommunicationSwitcherUtil communicationTypeSwitcher = new SerialControllerCommunicationSwitcherUtil(null);
						communicationTypeSwitcher.FinalizeSetPeer(selectedController, controller);
					}
					EventsManager.Instance.SendEvent(new UIEvent_BridgeIndicationEnd());
					bridgeIndicationInProgress = false;
					Draw(true, true);
				}));
				bridgeIndicationInProgress = true;
				Draw(true, true);
			} else {
				EventsManager.Instance.SendEvent(new UIEvent_BridgeIndicationEnd());
				bridgeIndicationInProgress = false;
				Draw(true, true);
			}
		}

		public void HandleSecondaryPortEnableToggle(bool on) {
			if (selectedMetaData.communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData) {
				(selectedMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).secondaryPortEnabled = on;
				// Forced, as the toggle leaves the status unchanged.
				Draw(true, true);
				// The controller is stopped only when the port is turned off, after the redraw has
				// already hidden the USB section.
				if (!on) {
					SerialCommsManager.Instance.StopController(selectedController);
				}
			}
		}

		/// <summary>
		/// Checks event types in turn and returns after the first match. Status changes use a
		/// non-forced Draw, so a repeat of the same status does nothing; the other events force a
		/// redraw.
		/// </summary>
		public void HandleEvent(BaseEvent baseEvent) {

			UIEvent_ControllerStatusChanged statusEvent = baseEvent as UIEvent_ControllerStatusChanged;
			if (statusEvent != null) {
				if (statusEvent.serialController == selectedController) {
					Draw(true, false);
				}
				return;
			}


			UIEvent_ControllerModulesUpdated modulesEvent = baseEvent as UIEvent_ControllerModulesUpdated;
			if (modulesEvent != null) {
				if (modulesEvent.serialController == selectedController) {
					Draw(true, true);
				}
				return;
			}

			UIEvent_ControllerMacAddressUpdated macAddressEvent = baseEvent as UIEvent_ControllerMacAddressUpdated;
			if (macAddressEvent != null) {
				if (macAddressEvent.serialController == selectedController) {
					Draw(true, true);
				}
				return;
			}
			UIEvent_UndoStackChanged clearEvent = baseEvent as UIEvent_UndoStackChanged;
			if (clearEvent != null) {
				// Redraws on strategy changes from the undo stack, but not when the change is first
				// added.
				if (clearEvent.commandState is ControllerSearchTypeChangedCommandState && clearEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added) {
					Draw(true, true);
				}
				return;
			}

			UIEvent_SecondarySerialPortStatusChanged secondaryPortEvent = baseEvent as UIEvent_SecondarySerialPortStatusChanged;
			if (secondaryPortEvent != null) {
				// redraw to refresh the 'is logging' status
				if (secondaryPortEvent.peerController == selectedController) {
					Draw(true, true);
				}
				return;
			}

		}
	}
