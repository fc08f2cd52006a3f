/*
 * Shows whether the wireless mode is active and offers to set it up or turn it off, treating more
 * than one serial controller as the active state. It registers for events while enabled and
 * redraws whenever a controller is created or destroyed. Turning the mode off goes through a
 * confirmation modal. The modal's action finds two controllers by their named boards, deletes one,
 * and switches the other back to USB with first-available port search.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Bottango;

public class ProKitWirelessMenu : MonoBehaviour, IEventResponder
{

    [SerializeField] GameObject enabledText = null;
    [SerializeField] GameObject disabledText = null;
    [SerializeField] TextMeshProUGUI buttonText = null;

    public void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnDisable()
    {
        // The null check skips deregistration if the events manager no longer exists.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Configure()
    {
        Draw();
    }

    void Draw()
    {
        //we're in wireless mode if there are 2.
        if(SerialCommsManager.Instance.GetAllControllers().Count > 1)
        {
            enabledText.SetActive(true);
            disabledText.SetActive(false);
            buttonText.text = "Disable";
        }
        else
        {
            enabledText.SetActive(false);
            disabledText.SetActive(true);
            buttonText.text = "Set Up";
        }
    }

    public void HandleButtonClick()
    {
        // Uses the same count test as Draw, so the action matches the label Draw last set.
        if (SerialCommsManager.Instance.GetAllControllers().Count > 1)
        {
            // The disable runs only if the user confirms in the modal.
            System.Action actionToDo = () =>
            {
                DisableProKit();
            };

            GenericModalData modalData = new GenericModalData("Disable Pro Kit Wireless?", "Do you want to disable Pro Kit Wireless functionality and connect back to your hardware via USB?" +
                "\n\n<b>Be sure to unplug Bottango Nova from your computer and plug Bottango Solar back into your computer via USB before proceeding.</b>", actionToDo);

            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
        }
        else
        {
            EventsManager.Instance.SendEvent(new UIEvent_SetUpProWireless());
        }
    }

    void DisableProKit()
    {
        CalveVan.SerialController novaController = null;
        CalveVan.SerialController solarController = null;
        foreach (CalveVan.SerialController serialController in SerialCommsManager.Instance.GetAllControllers())
        {
            if (SerialCommsManager.Instance.GetMetaDataForController(serialController).communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard == "SOLAR")
            {
                solarController = serialController;
            }
            else if (SerialCommsManager.Instance.GetMetaDataForController(serialController).communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard == "NOVA")
            {
                novaController = serialController;
            }
        }

        // If either board is missing, nothing is changed; the view is redrawn and a warning
        // logged.
        if(novaController == null || solarController == null)
        {
            Draw();
            Debug.LogWarning("Can't disable, can't find both boards?");
            return;
        }

        // One controller is deleted first, leaving the remaining board to be moved back to USB.
        SerialCommsManager.Instance.DeleteController(novaController, false, true);

        SerialControllerCommunicationSwitcherUtil util = new SerialControllerCommunicationSwitcherUtil(null);
        util.SetUSB(solarController);
        // After switching to USB, the port search takes the first available port and the
        // named-board filter is emptied, so no particular board name is required.
        SerialCommsManager.Instance.GetMetaDataForController(solarController).communicationTypeMetaData.portConnectionMetaData.portStrategy = USBPortConnectionMetaData.PortStrategy.FirstAvailable;
        SerialCommsManager.Instance.GetMetaDataForController(solarController).communicationTypeMetaData.portConnectionMetaData.searchNamedBoards = new System.Collections.Generic.List<string>();

        Draw();
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // The controller count decides the displayed state, so any creation or removal triggers a
        // redraw.
        if (baseEvent is UIEvent_ControllerCreated || baseEvent is UIEvent_ControllerDestroyed)
        {
            Draw();
        }
    }
}
