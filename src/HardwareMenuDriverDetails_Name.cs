/*
 * Shows and edits the name and connection type of one selected serial controller inside a hardware
 * menu details panel. Configure must run first: it stores the controller and its metadata, binds
 * the name input field to that metadata, and draws the panel. Draw rebuilds the connection label,
 * the one matching icon and the named-board line from the stored metadata. Draw runs again
 * whenever a relevant event arrives through the events manager. The change-type button sends a
 * modal event, or a warning modal instead when the driver's listen state blocks the change.
 */
using CalveVan;
using System;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango;

public class HardwareMenuDriverDetails_Name : MonoBehaviour, IHardwareMenuDriverDetailsSection, IEventResponder
{
    [SerializeField] private StudioStringInputField nameInputField;
    [SerializeField] private TextMeshProUGUI connectionTypeText;
    /// <summary>
    /// Only one of the five connection icons is left active after each Draw, or none when the type
    /// matches no case.
    /// </summary>
    [SerializeField] private GameObject usbIcon;
    [SerializeField] private GameObject bridgeIcon;
    [SerializeField] private GameObject peerIcon;
    [SerializeField] private GameObject networkIcon;
    [SerializeField] private GameObject dynamixelIcon;
    [SerializeField] private GameObject namedBoardGroup;
    [SerializeField] private GameObject changeConnectionTypeButtonParent;
    [SerializeField] private JalveVioButton changeConnectionTypeButton;
    [SerializeField] private TextMeshProUGUI namedBoardName;

    private SerialController selectedController;
    private SerialControllerMetaData selectedMetaData;


    /// <summary>
    /// Pause and Resume only toggle the name input field's paused flag, so the rest of the panel
    /// keeps redrawing on events.
    /// </summary>
    public void Pause()
    {
        nameInputField.paused = true;
    }
    public void Resume()
    {
        nameInputField.paused = false;
    }

    public void Configure(SerialController selectedController)
    {
        // Draw and the event filters read both of these fields, so Draw should not run before
        // Configure has set them.
        this.selectedController = selectedController;
        this.selectedMetaData = SerialCommsManager.Instance.GetMetaDataForController(selectedController);
        // Clearing first keeps the previous controller's text from staying in the field when the
        // panel is reused.
        nameInputField.Clear();
        // The field reads and writes the name through the metadata, builds a command state for the
        // controller, and copies the typed string into that state's newName.
        nameInputField.Configure(() => selectedMetaData.Name, (x) => selectedMetaData.Name = x, () => new SerialControllerNameChangedCommandState(selectedController), (ICommandState x, string s) => (x as SerialControllerNameChangedCommandState).newName = s, null);

        // The rename event fires when editing ends rather than on each keystroke, carrying the
        // name as stored in the metadata at that moment.
        nameInputField.OnFocusEnd += () => { EventsManager.Instance.SendEvent(new UIEvent_ControllerNameChanged(selectedController, selectedMetaData.Name)); };


        SetCommunicationType(selectedMetaData.communicationType);

        // When the BoltProject default is set, the whole button parent is hidden, so the
        // connection type cannot be changed from this panel.
        if (ProjectDefaults.Instance.BoltProject)
        {
            changeConnectionTypeButtonParent.SetActive(false);
        }
    }

    private void Draw()
    {
        usbIcon.SetActive(false);
        bridgeIcon.SetActive(false);
        peerIcon.SetActive(false);
        networkIcon.SetActive(false);
        dynamixelIcon.SetActive(false);

        // The label is built by appending, so the relay case can add the bridge's name in
        // brackets, for example "Connect to Wireless Bridge (Left)" when the bridge is named Left.
        string communicationMethodString = "";
        switch (selectedMetaData.communicationType)
        {
            case SerialCommunicationType.Serial:
                if (selectedMetaData.IsRelayBridge())
                {
                    communicationMethodString += "USB (Create Wireless Bridge)";
                    bridgeIcon.SetActive(true);
                }
                else
                {
                    communicationMethodString += "USB Connection";
                    usbIcon.SetActive(true);
                }
                break;
            case SerialCommunicationType.Relay:
                communicationMethodString += "Connect to Wireless Bridge";
                if ((selectedMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata != null)
                {
                    communicationMethodString += " (" + (selectedMetaData.communicationTypeMetaData as SerialCommunicationType_RelayPeer_MetaData).associatedBridgeControllerMetadata.Name + ")";
                }
                peerIcon.SetActive(true);
                break;
            case SerialCommunicationType.NetworkedSockets:
                communicationMethodString += "Local Network Connection";
                networkIcon.SetActive(true);
                break;
            case SerialCommunicationType.Dynamixel:
                communicationMethodString += "DYNAMIXEL via USB";
                dynamixelIcon.SetActive(true);
                break;
        }
        connectionTypeText.text = communicationMethodString;


        // The group stays hidden unless the shared metadata exists and its board name matches a
        // case; a match shows the display name, a space and namedBoardVersion.
        namedBoardGroup.SetActive(false);
        if (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata != null)
        {
            switch (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard)
            {
                case "NOVA":
                    namedBoardGroup.SetActive(true);
                    namedBoardName.text = "Nova " + selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.namedBoardVersion;
                    break;
                case "IMPULSE":
                    namedBoardGroup.SetActive(true);
                    namedBoardName.text = "Impulse " + selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.namedBoardVersion;
                    break;
                case "SOLAR":
                    namedBoardGroup.SetActive(true);
                    namedBoardName.text = "Solar " + selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.namedBoardVersion;
                    break;
            }
        }
    }

    /// <summary>
    /// The argument is not read; Draw takes the type from selectedMetaData instead.
    /// </summary>
    public void SetCommunicationType(SerialCommunicationType communicationType)
    {
        Draw();
    }

    public void HandleChangeConnectionTypeClick()
    {
        // Either of the two exported-animation listen states stops the change: a generic modal
        // explains why, and the return skips the connection-type modal.
        if (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata != null)
        {
            if (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.listenState == SharedCalveVanAPIMetaData.ListenState.ExportedAnimationsOnly ||
                selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.listenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_Exported)
            {
                var modalData = new GenericModalData("Unable To Swtich Connection Type", "This driver is set to \"Play Exported Animations\" rather than connect to this computer. You must change back to \"Live Computer Control\" first before you can change connection type.");
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
                return;
            }
        }
        EventsManager.Instance.SendEvent(new UIEvent_ShowDriverConnectionTypeModal(selectedController));
    }

    #region Event Responder

    public void OnEnable()
    {
        // Registering in OnEnable and unregistering in OnDisable means the panel only gets events
        // while it is active.
        EventsManager.Instance.RegisterResponder(this);
    }
    public void OnDisable()
    {
        // Unregistering is skipped when the manager instance is null.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }
    public void HandleEvent(BaseEvent baseEvent)
    {
        // Three of the event cases redraw only when the event names the selected controller; a
        // master live-state change redraws whichever controller is shown.
        switch (baseEvent)
        {
            case UIEvent_DriverConnectionTypeChanged uiEvent_DriverConnectionTypeChanged:
                if (uiEvent_DriverConnectionTypeChanged.controller == selectedController)
                {
                    Draw();
                }
                break;
            case UIEvent_ControllerModulesUpdated uiEvent_ControllerModulesUpdated:
                if (uiEvent_ControllerModulesUpdated.serialController == selectedController)
                {
                    Draw();
                }
                break;
            case UIEvent_MasterLiveStateChanged uiEvent_MasterLiveStateChanged:
                Draw();
                break;
            case UIEvent_ControllerStatusChanged uiEvent_ControllerStatusChanged:
                if (uiEvent_ControllerStatusChanged.serialController == selectedController)
                {
                    Draw();
                }
                break;
        }
    }

    #endregion
}
