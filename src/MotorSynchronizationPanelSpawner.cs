/*
 * Spawns the stepper synchronization panel when synchronization begins and removes it when
 * synchronization ends, when the master live state changes, when the motor's controller leaves
 * Connected status, or when the motor goes not live. Each removal despawns the tab content and
 * re-sends an end-synchronization event for the current motor. eatEndSync makes the spawner skip
 * that echo once. In Configure mode, selecting nothing or a non-Motor also despawns the content.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class MotorSynchronizationPanelSpawner : BaseMenuSpawner
{
    private Motor currentMotor;
    /// <summary>
    /// Set just before this spawner sends its own end event; the next end event it receives is
    /// swallowed and the flag is reset.
    /// </summary>
    private bool eatEndSync = false;


    protected override void Awake()
    {
        base.Awake();
        // Subscribed here and removed in OnDestroy, which checks first whether the selection
        // manager still exists.
        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSelectionChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSelectionChanged;
        }
    }


    public override void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_BeginMotorSynchronization synchronizationEvent)
        {
            Show(true);
            (clone as MotorSynchronizationPanel).Configure(synchronizationEvent.motor);
            currentMotor = synchronizationEvent.motor;
            // Reports the panel's height to the tab content fill.
            EventsManager.Instance.SendEvent(new UIEvent_TabContentFillSpawned(this, (transform as RectTransform).rect.height));

        }
        else if (baseEvent is UIEvent_EndMotorSynchronization)
        {
            // Swallows the echo of an end event this spawner sent itself, so it is not handled a
            // second time.
            if (eatEndSync)
            {
                eatEndSync = false;
            }
            else if (IsShown)
            {
                // An end event from elsewhere, such as the panel's Cancel, is re-sent with the
                // stored motor after despawning.
                eatEndSync = true;
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(currentMotor));
                currentMotor = null;
            }
        }
        else if(baseEvent is UIEvent_MasterLiveStateChanged)
        {
            if(IsShown)
            {
                eatEndSync = true;
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(currentMotor));
                currentMotor = null;
            }
        }
        else if (baseEvent is UIEvent_ControllerStatusChanged controllerEvent)
        {
            // Only the controller of the motor being synchronized matters, and only a status other
            // than Connected closes the panel.
            if (IsShown 
                && currentMotor != null
                && currentMotor.serialController == controllerEvent.serialController
                && SerialCommsManager.Instance.GetMetaDataForController(controllerEvent.serialController).Status != SerialControllerStatus.Connected)
            {
                eatEndSync = true;
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(currentMotor));
                currentMotor = null;
            }
        }

        else if (baseEvent is UIEvent_EffectorLiveChanged liveChanged)
        {
            // Only the current motor switching to not live closes the panel.
            if (IsShown
                && currentMotor != null
                && currentMotor == liveChanged.effector
                && !liveChanged.isLive)
            {
                eatEndSync = true;
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(currentMotor));
                currentMotor = null;
            }
        }
        // Base handling runs after the cases above.
        base.HandleEvent(baseEvent);
    }

    
    private void OnSelectionChanged(ISelectable selectedItem)
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
        {
            // In Configure mode, a null selection or one that is not a Motor despawns the panel
            // content.
            if (selectedItem == null || !(selectedItem is Motor))
            {
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
            }
        }
    }

}
