/*
 * Drives a colored light for one hardware effector. EffectorStatusColors maps each EffectorStatus
 * to red, yellow or green. The indicator asks its effector for its status and passes the mapped
 * color to the StatusIndicator base. Configure must supply an effector first, and until then every
 * event is ignored. Controller, effector-live and synchronization events refresh the light only
 * when they concern this effector, while a master live change refreshes every indicator.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using JalveVio.Bottango;

public static class EffectorStatusColors
{
    public static StatusIndicatiorColor GetColorForStatus(EffectorStatus status)
    {
        // Every not-live state shows red, live but desynced shows yellow, and live and synced
        // shows green.
        switch (status)
        {
            case EffectorStatus.MasterNotLive:
            case EffectorStatus.DriverNotLive:
            case EffectorStatus.EffectorNotLive:
                return StatusIndicatiorColor.Red;

            case EffectorStatus.LiveAndDesynced:
                return StatusIndicatiorColor.Yellow;

            case EffectorStatus.LiveAndSynced:
                return StatusIndicatiorColor.Green;
        }

        // Any status not matched above also falls back to red.
        return StatusIndicatiorColor.Red;
    }
}

public class EffectorStatusIndicator : StatusIndicator, IEventResponder
{
    IHardwareEffector associatedEffector = null;

    private void Awake()
    {
        // Registered in Awake, before Configure can set an effector; the null check in HandleEvent
        // covers that gap.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (associatedEffector == null)
            return;

        if (baseEvent is UIEvent_ControllerStatusChanged controllerChanged)
        {
            // Compares against the serial controller that drives this effector, so a change on any
            // other controller is ignored.
            if (controllerChanged.serialController == SerialCommsManager.Instance.GetControllerForHardwareEffector(associatedEffector))
                UpdateEffectorStatus();

        }
        else if (baseEvent is UIEvent_EffectorLiveChanged liveChanged)
        {
            if (liveChanged.effector == associatedEffector)
                UpdateEffectorStatus();
        }
        else if(baseEvent is UIEVent_MotorSynchronizationChanged synchChanged)
        {
            if (synchChanged.motor == associatedEffector)
                UpdateEffectorStatus();
        }
        else if (baseEvent is UIEvent_MasterLiveStateChanged masterChanged)
        {
            UpdateEffectorStatus();
        }
    }

    public void Configure(IHardwareEffector effector)
    {
        associatedEffector = effector;       
        
        // The first color is applied without animation, so a newly configured indicator shows its
        // state at once.
        UpdateStatusNonAnimated(EffectorStatusColors.GetColorForStatus(associatedEffector.GetEffectorStatus()));
    }

    public void UpdateEffectorStatus()
    {
        if (associatedEffector == null)
            return;
        
        // Later status changes go through the animated UpdateStatus.
        UpdateStatus(EffectorStatusColors.GetColorForStatus(associatedEffector.GetEffectorStatus()));
    }

    public override void Refresh()
    {
        UpdateEffectorStatus();
    }
}
