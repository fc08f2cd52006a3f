/*
 * Draws the advanced communication section of the driver details panel, setting the baud rate
 * field and the message length readout according to the driver's communication type. Configure
 * stores the controller and its metadata and then draws. After that, events redraw the section
 * whenever that controller's modules or connection type change. The details panel calls Pause and
 * Resume on the baud field while it switches controllers.
 */
using CalveVan;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;

public class HardwareMenuDriverDetails_Advanced_CommsType : MonoBehaviour, IHardwareMenuDriverDetailsSection, IEventResponder
{
    [SerializeField] TextMeshProUGUI baudRateHeader;
    [SerializeField] StudioIntInputField baudRateInputField;
    [SerializeField] GameObject baudRateParent;

    [SerializeField] GameObject messageLengthParent;
    [SerializeField] TextMeshProUGUI messageLengthText;
    [SerializeField] CanvasGroup canvasGroup;

    private SerialControllerMetaData selectedMetaData;
    private SerialController selectedController;

    public void Configure(SerialController selectedController)
    {
        // In this project mode the whole section is set not interactable.
        if(ProjectDefaults.Instance.BoltProject)
        {
            canvasGroup.interactable = false;
        }

        this.selectedController = selectedController;
        selectedMetaData = SerialCommsManager.Instance.GetMetaDataForController(selectedController);
        Draw();
    }

    public void OnEnable()
    {
        // Listens for events only while enabled; disabling removes the registration.
        EventsManager.Instance.RegisterResponder(this);
    }

    public void OnDisable()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Both event types redraw only when they are for the controller being shown.
        if (baseEvent is UIEvent_ControllerModulesUpdated)
        {
            if ((baseEvent as UIEvent_ControllerModulesUpdated).serialController == selectedController)
            {
                Draw();
            }
        }
        else if(baseEvent is UIEvent_DriverConnectionTypeChanged)
        {
            if((baseEvent as UIEvent_DriverConnectionTypeChanged).controller == selectedController)
            {
                Draw();
            }
        }
    }

    public void Pause()
    {
        baudRateInputField.paused = true;
    }

    public void Resume()
    {
        baudRateInputField.paused = false;
    }

    private void Draw()
    {
        USBPortConnectionMetaData portConnectionMetaData;
        // Each case sets which rows are visible and how the baud field is bound; a type with no
        // case returns without changing anything, so the previous drawing stays.
        switch (selectedMetaData.communicationType)
        {
            default:
                break;
            case SerialCommunicationType.Serial:
                baudRateParent.SetActive(true);
                // Serial drivers without port metadata hide the baud row, but still show the
                // message length.
                portConnectionMetaData = selectedMetaData.communicationTypeMetaData.portConnectionMetaData;
                if (portConnectionMetaData != null)
                {
                    baudRateInputField.Clear();

                    // The field is bound with a getter and setter for the port's BaudRate, a
                    // factory for a baud-rate command state, and a callback that writes the
                    // entered value into that state's newRate.
                    baudRateInputField.Configure(() => { return portConnectionMetaData.BaudRate; },
                                                (int x) => { portConnectionMetaData.BaudRate = x; },
                                                () => { return new ControllerBaudRateChangedComandState(selectedController); },
                                                (ICommandState x, int i) => { (x as ControllerBaudRateChangedComandState).newRate = i; });

                    // When editing of the field ends, the selected controller is stopped.
                    baudRateInputField.OnFocusEnd += () => SerialCommsManager.Instance.StopController(selectedController);

                    baudRateHeader.text = "Baud Rate:";
                }
                else
                {
                    baudRateParent.SetActive(false);
                    baudRateInputField.Clear();
                }

                messageLengthParent.SetActive(true);
                messageLengthText.text = selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.maxMessageLength.ToString();

                break;

            case SerialCommunicationType.NetworkedSockets:
                // Networked sockets have no baud rate, so only the message length is shown.
                baudRateParent.SetActive(false);
                baudRateInputField.Clear();

                messageLengthParent.SetActive(true);
                messageLengthText.text = selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.maxMessageLength.ToString();
                break;

            case SerialCommunicationType.Relay:
                // Relay drivers bind the same port BaudRate as serial ones, but under a
                // logging-port label.
                portConnectionMetaData = selectedMetaData.communicationTypeMetaData.portConnectionMetaData;
                if (portConnectionMetaData != null)
                {
                    baudRateInputField.Clear();

                    baudRateInputField.Configure(() => { return portConnectionMetaData.BaudRate; },
                                                (int x) => { portConnectionMetaData.BaudRate = x; },
                                                () => { return new ControllerBaudRateChangedComandState(selectedController); },
                                                (ICommandState x, int i) => { (x as ControllerBaudRateChangedComandState).newRate = i; });

                    baudRateInputField.OnFocusEnd += () => SerialCommsManager.Instance.StopController(selectedController);

                    baudRateHeader.text = "USB Logging Port Baud Rate:";
                }
                else
                {
                    baudRateParent.SetActive(false);
                    baudRateInputField.Clear();
                }

                messageLengthParent.SetActive(true);
                messageLengthText.text = selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.maxMessageLength.ToString();
                break;

            case SerialCommunicationType.Dynamixel:
                baudRateParent.SetActive(true);
                baudRateInputField.Clear();

                // The getter returns 0 and the setter does nothing whenever the metadata is not
                // the Dynamixel type.
                baudRateInputField.Configure(() => { return selectedMetaData.communicationTypeMetaData is SerialCommunicationType_Dynamixel_MetaData ? (selectedMetaData.communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).baudRate : 0; },
                                                (int x) => { if (!(selectedMetaData.communicationTypeMetaData is SerialCommunicationType_Dynamixel_MetaData)) { return; } (selectedMetaData.communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).baudRate = x; },
                                                () => { return new ControllerBaudRateChangedComandState(selectedController); },
                                                (ICommandState x, int i) => { (x as ControllerBaudRateChangedComandState).newRate = i; });

                baudRateInputField.OnFocusEnd += () => SerialCommsManager.Instance.StopController(selectedController);

                baudRateHeader.text = "Baud Rate: (Default: 57600)";

                // Dynamixel is the only branch that hides the message length.
                messageLengthParent.SetActive(false);
                break;
        }
    }
}
