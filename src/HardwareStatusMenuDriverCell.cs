/*
 * Shows one controller row in the hardware status list: a status indicator, the name, a live
 * toggle and text, the last port, and a child cell for each motor, event or media effector on that
 * controller. Configure must run first, because it stores the controller that every other method
 * reads. It clones the three effector templates for matching effectors and then hides the
 * templates. Draw rereads the controller's metadata from SerialCommsManager each time, so the row
 * follows the manager's current state. While enabled, the row redraws with animation on status or
 * module updates that name its own controller.
 */
using CalveVan;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango;

public class HardwareStatusMenuDriverCell : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private ControllerStatusIndicator statusIndicator;

    [SerializeField]    
    private TMPro.TextMeshProUGUI nameText;

    [SerializeField]
    private JalveVioToggle liveToggle;

    [SerializeField]
    private TMPro.TextMeshProUGUI liveStatusText;

    [SerializeField]
    private TMPro.TextMeshProUGUI portText;

    [SerializeField]
    private HardwareStatusMenuMotorCell motorCellTemplate;

    [SerializeField]
    private HardwareStatusMenuEventCell eventCellTemplate;

    [SerializeField]
    private HardwareStatusMenuMediaCell mediaCellTemplate;

    [SerializeField]
    private HardwareStatusMenuDriverConfigAnimationMode animModeSettings;

    [SerializeField]
    private HardwareStatusMenuDriverConfigConnection connectionSettings;

    [SerializeField]
    private HardwareMenu hardwareMenu;

    /// <summary>
    /// Set by Configure; Draw, SetDriverLive, SelectDriver and HandleEvent all read it and expect
    /// it to be assigned.
    /// </summary>
    private SerialController controller;
    public void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnDisable()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void Configure(SerialController controller)
    {
        // The templates are activated so the clones start active, and they are hidden again after
        // the loop so only the clones show.
        motorCellTemplate.gameObject.SetActive(true);
        eventCellTemplate.gameObject.SetActive(true);
        mediaCellTemplate.gameObject.SetActive(true);
        this.controller = controller;        
        statusIndicator.Configure(controller, false);

        nameText.text = controller.Name;

        var md = SerialCommsManager.Instance.GetMetaDataForController(controller);
        liveToggle.SetState(!md.AutoconnectDisabled, false);
        liveStatusText.text = !md.AutoconnectDisabled ? "LIVE" : "OFF";

        // Each effector gets at most one cell, matched in the order Motor, EventCaster,
        // BotMediaEffector. An effector of any other type gets no cell.
        foreach (var effector in md.Effectors)
        {
            if(effector is Motor motor)
            {
                GameObject cellObj = GameObject.Instantiate(motorCellTemplate, motorCellTemplate.transform.parent).gameObject;
                HardwareStatusMenuMotorCell cell = cellObj.GetComponent<HardwareStatusMenuMotorCell>();
                cell.Configure(motor);
            }
            else if (effector is EventCaster eventCaster)
            {
                GameObject cellObj = GameObject.Instantiate(eventCellTemplate, eventCellTemplate.transform.parent).gameObject;
                HardwareStatusMenuEventCell cell = cellObj.GetComponent<HardwareStatusMenuEventCell>();
                cell.Configure(eventCaster);
            }
            else if(effector is BotMediaEffector media)
            {
                GameObject cellObj = GameObject.Instantiate(mediaCellTemplate, mediaCellTemplate.transform.parent).gameObject;
                HardwareStatusMenuMediaCell cell = cellObj.GetComponent<HardwareStatusMenuMediaCell>();
                cell.Configure(media);
            }
        }     
        
        motorCellTemplate.gameObject.SetActive(false);
        eventCellTemplate.gameObject.SetActive(false);
        mediaCellTemplate.gameObject.SetActive(false);

        // The connection panel is optional; when it is assigned, it is shown and bound to the same
        // controller as this row.
        if(connectionSettings != null)
        {
            this.connectionSettings.gameObject.SetActive(true);
            this.connectionSettings.Configure(controller);
        }
        // The first draw is not animated, so the toggle jumps straight to its state when the row
        // appears.
        Draw(false);
    }

    private void Draw(bool animated)
    {
        var md = SerialCommsManager.Instance.GetMetaDataForController(controller);

        liveToggle.SetState(!md.AutoconnectDisabled, animated);
        liveStatusText.text = !md.AutoconnectDisabled ? "LIVE" : "OFF";

        // The port text prefers the last successful port, then the last opened port, and is blank
        // when both equal string.Empty.
        if (md.LastSuccessfulPort != string.Empty)
        {
            portText.text = "Last Port: " + md.LastSuccessfulPort;
        }
        else if (md.LastOpenedPort != string.Empty)
        {
            portText.text = "Last Port: " + md.LastOpenedPort;
        }
        else
        {
            portText.text = "";
        }

        if (animModeSettings != null)
        {
            // The animation mode panel shows only when shared API metadata exists, the relay type
            // is not Peer, and the listen state is one of the two toggleable states. Any other
            // combination hides it.
            if(md.communicationTypeMetaData.sharedSerialAPIMetadata != null && md.communicationTypeMetaData.sharedSerialAPIMetadata.relayType != SharedCalveVanAPIMetaData.RelayType.Peer &&
                (md.communicationTypeMetaData.sharedSerialAPIMetadata.listenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_Exported ||
                md.communicationTypeMetaData.sharedSerialAPIMetadata.listenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_LiveControl))
            {
                this.animModeSettings.gameObject.SetActive(true);
                this.animModeSettings.Configure(controller);
            }
            else
            {
                this.animModeSettings.gameObject.SetActive(false);
            }
        }
    }

    public void SetDriverLive(bool live)
    {
        // The status text is read back from the metadata after the call, so it shows what the
        // manager applied rather than only the requested value.
        SerialCommsManager.Instance.SetControllerLive(controller, live);

        var md = SerialCommsManager.Instance.GetMetaDataForController(controller);
        liveStatusText.text = !md.AutoconnectDisabled ? "LIVE" : "OFF";
    }

    public void SelectDriver()
    {
        // The selection event is sent before the hardware menu switches to configuration, so
        // listeners know the controller when that view opens.
        EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(controller));
        hardwareMenu.SetConfigure();
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if(baseEvent is UIEvent_ControllerStatusChanged controllerStatusChanged)
        {
            if(controllerStatusChanged.serialController == this.controller)
            {
                Draw(true);
            }
        }
        else if(baseEvent is UIEvent_ControllerModulesUpdated controllerModulesUpdated)
        {
            if (controllerModulesUpdated.serialController == this.controller)
            {
                Draw(true);
            }
        }
    }
}
