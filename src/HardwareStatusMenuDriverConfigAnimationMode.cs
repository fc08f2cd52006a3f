/*
 * Lets the user switch a controller between two animation command sources, live USB control and
 * exported data, and shows the current choice on two toggles. The current mode is read from the
 * controller's shared API metadata listen state on every access. A switch queues a priority
 * configuration command and locks the panel. The panel stays locked until a modules-updated event
 * for the same controller arrives, which clears the wait and redraws. Configure must run before
 * Draw, because Draw reads the stored controller.
 */
using UnityEngine;
using UnityEngine.UI;
using CalveVan;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;

public class HardwareStatusMenuDriverConfigAnimationMode : MonoBehaviour, IEventResponder
{
    public JalveVioToggle liveUSBToggle;
    public JalveVioToggle exportedToggle;

    public CanvasGroup interactiveGrp;

    private SerialController controller;

    /// <summary>
    /// True from the moment a switch command is sent until the controller's modules update. While
    /// it is true, Draw does not re-enable the panel.
    /// </summary>
    private bool waitingForModules = false;

    private SharedCalveVanAPIMetaData.ListenState CurrentListenState
    {
        get
        {
            // Without shared API metadata, the state reads as LiveControlOnly. Neither switch
            // method nor Draw's toggle branches act on that state.
            if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata != null)
            {
                return SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata.listenState;
            }
            return SharedCalveVanAPIMetaData.ListenState.LiveControlOnly;
        }
    }

    public void Configure(SerialController controller)
    {
        this.controller = controller;
        Draw(false);
    }

    private void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDisable()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void SetLiveUSB()
    {
        // The switch acts only from Toggleable_Exported, so tapping it while already on live USB
        // sends nothing.
        if(CurrentListenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_Exported)
        {
            CommandIntent_SetConfiguration pongIntent = new CommandIntent_SetConfiguration(CommandIntent_SetConfiguration.ConfigurationType.CommandSource, controller);
            pongIntent.SetAnimCommandSourceTokens(2);

            controller.AddPriorityCommand(pongIntent);

            this.interactiveGrp.interactable = false;

            waitingForModules = true;
        }        
    }

    public void SetExported()
    {
        // This mirrors SetLiveUSB and acts only from Toggleable_LiveControl.
        if (CurrentListenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_LiveControl)
        {
            CommandIntent_SetConfiguration pongIntent = new CommandIntent_SetConfiguration(CommandIntent_SetConfiguration.ConfigurationType.CommandSource, controller);
            pongIntent.SetAnimCommandSourceTokens(3);

            controller.AddPriorityCommand(pongIntent);

            this.interactiveGrp.interactable = false;

            waitingForModules = true;
        }
    }

    private void Draw(bool animated)
    {
        if(CurrentListenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_Exported)
        {
            liveUSBToggle.SetState(false, animated);
            exportedToggle.SetState(true, animated);
        } 
        else if (CurrentListenState == SharedCalveVanAPIMetaData.ListenState.Toggleable_LiveControl)
        {
            liveUSBToggle.SetState(true, animated);
            exportedToggle.SetState(false, animated);
        }

        // The panel is interactive only with a handshaken, live controller and no pending switch.
        // The toggles keep their last state when the listen state is not toggleable.
        if (controller.IsHandshake && controller.IsLive)
        {
            if (!waitingForModules)
            {
                this.interactiveGrp.interactable = true;
            }
        }
        else
        {
            this.interactiveGrp.interactable = false;
        }
    }

    public void ExportAnimationData()
    {
        EventsManager.Instance.SendEvent(new UIEvent_ShowExportModal());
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
        else if (baseEvent is UIEvent_ControllerModulesUpdated controllerModulesUpdated)
        {
            if (controllerModulesUpdated.serialController == this.controller)
            {
                // The modules update ends the pending switch, so the wait flag is cleared and the
                // panel is unlocked before Draw applies the connection check again.
                waitingForModules = false;
                this.interactiveGrp.interactable = true;
                Draw(true);
            }
        }
        else if (baseEvent is UIEvent_MasterLiveStateChanged masterLiveChanged)
        {         
            // A master live change is not tied to one controller, so every instance redraws.
            Draw(true);            
        }
    }
}
