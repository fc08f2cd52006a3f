/*
 * Shows and edits the global live switch and the project's live-on-launch default. Configure runs
 * on enable and sets both toggles and the status indicator without animation. The master toggle
 * only forwards to SerialCommsManager.SetLive; the toggle and indicator are updated again,
 * animated, when UIEvent_MasterLiveStateChanged arrives. Live-on-launch changes are written to
 * project defaults and recorded for undo, and undo or redo restores the toggle from
 * UIEvent_UndoStackChanged.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;


public class HardwareMenuMaster : MonoBehaviour, IEventResponder
{
    [SerializeField] private StatusIndicator masterStatusIndicator;
    [SerializeField] private JalveVioToggle masterToggle;
    [SerializeField] private JalveVioToggle masterLiveOnLaunchToggle;

    void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    private void OnEnable()
    {
        Configure();
    }

    public void Configure()
    {

        masterToggle.SetState(SerialCommsManager.Instance.live, false);
        // The live-on-launch toggle is optional, so every use of it is null-checked.
        if(masterLiveOnLaunchToggle != null)
        {
            masterLiveOnLaunchToggle.SetState(ProjectDefaults.Instance.defaults.liveOnLaunch, false);
        }        
        masterStatusIndicator.UpdateStatusNonAnimated(SerialCommsManager.Instance.live ? StatusIndicatiorColor.Green : StatusIndicatiorColor.Red);
    }

    public void HandleMasterToggleChanged(bool value)
    {
        // The live state is not written to the UI here; it comes back through
        // UIEvent_MasterLiveStateChanged.
        SerialCommsManager.Instance.SetLive(value);
    }

    public void HandleMasterLiveOnLaunch(bool value)
    {
        MasterLiveOnLaunchChangedCommandState commandState = new MasterLiveOnLaunchChangedCommandState();
        // The new value is applied before the command state is registered, so registration only
        // records the change for undo.
        ProjectDefaults.Instance.defaults.liveOnLaunch = value;
        commandState.newValue = value;
        StudioUndo.Instance.RegisterCommandState(commandState);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_MasterLiveStateChanged eMaster:
                masterToggle.SetState(eMaster.isLive, true);
                masterStatusIndicator.UpdateStatus(eMaster.isLive ? StatusIndicatiorColor.Green : StatusIndicatiorColor.Red, true);
                break;
            case UIEvent_UndoStackChanged eStack:
                // Only undo-stack events carrying this command type are handled. Apply shows
                // newValue and Revert shows oldValue; only the toggle is updated here, not the
                // project default.
                if(eStack.commandState as MasterLiveOnLaunchChangedCommandState != null && masterLiveOnLaunchToggle != null)
                {
                    if(eStack.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                    {
                        masterLiveOnLaunchToggle.SetState((eStack.commandState as MasterLiveOnLaunchChangedCommandState).newValue, true);
                    }
                    else if(eStack.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                    {
                        masterLiveOnLaunchToggle.SetState((eStack.commandState as MasterLiveOnLaunchChangedCommandState).oldValue, true);
                    }
                }
                break;
            default: break;
        }
    }
}
