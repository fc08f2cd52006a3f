/*
 * Shows settings that apply to the whole controller: the live-on-launch toggle for every type,
 * then driver version, audio keyframe mode and stop button behavior for serial-family controllers,
 * or a verbose log toggle for Dynamixel. The component registers with EventsManager in Awake and
 * unregisters on destroy. It redraws when the selected controller's modules, connection type or
 * status change, and resyncs its toggles after undo or redo. Configure must run before Draw or any
 * handler, because they all read selectedMetaData. Stop button changes skip the undo stack and are
 * sent to the controller as a priority configuration command.
 */
using CalveVan;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;

/// <summary>
/// General UI for setting controller/driver behaviour:
///
/// - Launch on driver connection option
/// - Driver version display
/// - dynamixel verbose log option
/// - audio keyframe mode
/// </summary>
public class HardwareMenuDriverDetails_Advanced_DriverDetails : MonoBehaviour, IHardwareMenuDriverDetailsSection, IEventResponder
{
    [SerializeField] private JalveVioToggle driverLiveOnLaunchToggle;
    [SerializeField] private GameObject versionParent;
    [SerializeField] private TextMeshProUGUI versionText;
    [SerializeField] private GameObject dynamixelVerboseLogParent;
    [SerializeField] private JalveVioToggle dynamixelVerboseLogToggle;
    [SerializeField] private GameObject audioKeyframeTypeParent;
    [SerializeField] private TextMeshProUGUI audioKeyframeTypeText;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private GameObject stopButtonParent;
    [SerializeField] private TextMeshProUGUI stopStaticText;
    [SerializeField] private TMP_Dropdown dynamicStopDropdown;

    private SerialControllerMetaData selectedMetaData;
    private SerialController selectedController;

    public void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    public void OnDestroy()
    {
        // The null check keeps teardown from throwing when the events manager instance no longer
        // exists.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Configure(SerialController selectedController)
    {
        if (ProjectDefaults.Instance.BoltProject)
        {
            canvasGroup.interactable = false;
        }
        this.selectedController = selectedController;
        selectedMetaData = SerialCommsManager.Instance.GetMetaDataForController(selectedController);
        
        Draw();
    }
    
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_UndoStackChanged undoChanged
                && undoChanged.commandState is ControllerLiveOnLaunchChangedCommandState && undoChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
        {
            // After undo or redo, the toggle is reset from the already-restored metadata value.
            driverLiveOnLaunchToggle.SetState(selectedMetaData.LiveOnLaunch, true);
        }
        else if (baseEvent is UIEvent_UndoStackChanged undoChangedDynamixel
                && undoChangedDynamixel.commandState is ControllerDynamixeVerboseLogCommandState && undoChangedDynamixel.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
        {
            // Only applies when the current metadata is Dynamixel metadata.
            if (selectedMetaData.communicationTypeMetaData is SerialCommunicationType_Dynamixel_MetaData dynamixelMetaData)
            {
                // The verbose toggle is resynced only when the current metadata is Dynamixel
                // metadata.
                dynamixelVerboseLogToggle.SetState(dynamixelMetaData.verboseLog, true);
            }
        }
        else if (baseEvent is UIEvent_ControllerModulesUpdated updatedEvent)
        {
            if (updatedEvent.serialController == selectedController)
            {
                Draw();
            }
        }
        else if (baseEvent is UIEvent_DriverConnectionTypeChanged typeChange)
        {
            if (typeChange.controller == selectedController)
            {
                Draw();
            }
        }
        else if (baseEvent is UIEvent_ControllerStatusChanged statusChanged)
        {
            // Status changes matter because the stop button row depends on IsLive and IsHandshake.
            if (statusChanged.serialController == selectedController)
            {
                Draw();
            }
        }
    }

    /// <summary>
    /// Pause and Resume do nothing, because this section has no input fields to suspend.
    /// </summary>
    public void Pause()
    {
        return;
    }
    
    public void Resume()
    {
        return;
    }

    public void Draw()
    {
        driverLiveOnLaunchToggle.SetState(selectedMetaData.LiveOnLaunch, false);
        switch (selectedMetaData.communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
                versionParent.SetActive(true);
                // The version text is a fixed string and is not read from the connected driver.
                versionText.text = "0.8.0d1";
                dynamixelVerboseLogParent.SetActive(false);
                audioKeyframeTypeParent.SetActive(true);
                // Any audio keyframe type other than TriggerEvent is shown as "i2s Audio".
                if (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.audioKeyframeType == SharedCalveVanAPIMetaData.AudioKeyframeType.TriggerEvent)
                {
                    audioKeyframeTypeText.text = "Trigger Event";
                }
                else
                {
                    audioKeyframeTypeText.text = "i2s Audio";
                }

                // The stop row is shown only while the controller is live and handshaken and its
                // behavior is not Unsupported.
                if (!selectedController.IsLive || !selectedController.IsHandshake ||selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.stopButtonBehavior == SharedCalveVanAPIMetaData.StopButtonBehavior.Unsupported)
                {
                    stopButtonParent.SetActive(false);
                }
                else
                {
                    stopButtonParent.SetActive(true);
                    if (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.stopButtonIsDynamic)
                    {
                        stopStaticText.gameObject.SetActive(false);
                        dynamicStopDropdown.gameObject.SetActive(true);
                        // Pause maps to dropdown index 0 and every other behavior to index 1;
                        // SetStopButtonBehavior reverses this mapping.
                        dynamicStopDropdown.SetValueWithoutNotify(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.stopButtonBehavior == SharedCalveVanAPIMetaData.StopButtonBehavior.Pause ? 0 : 1);
                    }
                    else
                    {
                        stopStaticText.gameObject.SetActive(true);
                        dynamicStopDropdown.gameObject.SetActive(false);
                        // For a non-dynamic stop button, the behavior is shown as fixed text
                        // instead of a dropdown.
                        stopStaticText.text = selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.stopButtonBehavior == SharedCalveVanAPIMetaData.StopButtonBehavior.Pause ? "Pause Animation Playback Only" : "Pause Animation & Turn Master OFF";
                    }
                }
                break;
            
            case SerialCommunicationType.Dynamixel:
                versionParent.SetActive(false);
                audioKeyframeTypeParent.SetActive(false);
                dynamixelVerboseLogParent.SetActive(true);
                stopButtonParent.SetActive(false);

                dynamixelVerboseLogToggle.SetState((selectedMetaData.communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).verboseLog, false);
                break;
        }
    }

    /// <summary>
    /// The undo entry records the old value as !verbose because a toggle only flips the boolean;
    /// the controller is then stopped.
    /// </summary>
    public void SetDynamixelVerboseLog(bool verbose)
    {
        (selectedMetaData.communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).verboseLog = verbose;
        StudioUndo.Instance.RegisterCommandState(new ControllerDynamixeVerboseLogCommandState(selectedController, !verbose, verbose));
        SerialCommsManager.Instance.StopController(selectedController);
    }
    
    public void HandleDriverLiveOnLaunch(bool value)
    {
        // The command state is created before the assignment, and its newValue is filled in
        // afterwards.
        var commandState = new ControllerLiveOnLaunchChangedCommandState(selectedController);
        selectedMetaData.LiveOnLaunch = value;
        commandState.newValue = value;
        StudioUndo.Instance.RegisterCommandState(commandState);
    }

    public void SetStopButtonBehavior(int val)
    {
        // Dropdown index 0 becomes enum value 1 and any other index becomes 2; for example, val 1
        // gives 2.
        var newBehavior = (SharedCalveVanAPIMetaData.StopButtonBehavior)(val == 0 ? 1: 2);
         //note:  0 = Off, 1 = Pause, 2 = Pause & Master 
        if (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.stopButtonBehavior != newBehavior)
        {
            selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.stopButtonBehavior = newBehavior;
            CommandIntent_SetConfiguration intent = new CommandIntent_SetConfiguration(CommandIntent_SetConfiguration.ConfigurationType.StopButton, selectedController);
            // The raw dropdown index val is passed for the tokens, not the enum value.
            intent.SetStopButtonBehaviorTokens(val);
            selectedController.AddPriorityCommand(intent);
        }
    }
}
