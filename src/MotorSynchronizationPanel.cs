/*
 * Drives the stepper synchronization panel: manual steps, auto-homing in either direction, marking
 * the motor synchronized, or cancelling. Configure stores the motor and enables the auto buttons
 * from the stepper's valid auto-sync directions. Auto-homing starts only after the user confirms a
 * modal, and then shows a blocker and a direction hint. If the panel hides, or the mode switches
 * to hardware or media, while an auto-sync is pending and the motor is unsynchronized, the motor
 * is set back to not live.
 */
using System;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango;
using static CommandIntent_ManualResyncMotor;

public class MotorSynchronizationPanel : BaseMenu
{
    [SerializeField] private JalveVioButton counterClockwiseAutoButton;
    [SerializeField] private JalveVioButton clockwiseAutoButton;
    [SerializeField] private GameObject autoSyncBlocker;
    [SerializeField] private GameObject clockwiseAutoHint;
    [SerializeField] private GameObject counterClockwiseAutoHint;

    private Motor motor;
    /// <summary>
    /// Set when an auto-home is confirmed; cleared only when an unfinished auto-sync is disabled.
    /// </summary>
    private bool autoSyncInProgress;

    public void Configure(Motor motor)
    {
        this.motor = motor;
        autoSyncBlocker.SetActive(false);
        UpdateAutoSyncInteractivity();

    }

    public override void Hide(bool animated, Action onComplete)
    {
        // Checked before hiding, so an unfinished auto-home does not leave the motor live.
        EvaluateDisableIncompleteAutoStepper();
        base.Hide(animated, onComplete);
    }

    public void Cancel()
    {
        // Only announces the end; the spawner reacts to this event by despawning the panel.
        EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(motor));
    }

    public void MarkComplete()
    {
        // Sends a home sync with zero steps, then flags the motor synchronized and announces both
        // the change and the end of synchronization.
        motor.ManualSync(SyncType.home, 0);
        motor.SetSynchronized(true);
        EventsManager.Instance.SendEvent(new UIEVent_MotorSynchronizationChanged(motor, true));
        EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(motor));
    }

    public void AutoStep(int direction)
    {
        GenericModalData data = new GenericModalData(
            "Auto Home?",
            "Are you sure you want to auto-home this stepper? It will rotate continuously in the direction you " +
            "selected until your custom callback code says that it has reached home. If you do not have limit " +
            "switches and call back code setup, you should manually step by a set number of steps (1, 10, 100) instead.", 
            () => {

                // A positive direction means clockwise; zero or negative means counter-clockwise.
                bool clockwise = direction > 0;
                SyncType type = clockwise ? SyncType.autoCW : SyncType.autoCC;

                motor.ManualSync(type, 0);
                autoSyncBlocker.SetActive(true);
                clockwiseAutoHint.SetActive(clockwise);
                counterClockwiseAutoHint.SetActive(!clockwise);

                autoSyncInProgress = true;
            });
        EventsManager.Instance.SendEvent(new
            UIEvent_ShowGenericModal(data));
        

    }

    public void Step(int stepAmount)
    {
        // The signed step count is passed straight through with a move sync.
        motor.ManualSync(SyncType.move, stepAmount);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if(baseEvent is UIEvent_StepperAutoSyncValidDirectionChanged changedEvent)
        {
            if(changedEvent.stepper == motor)
            {
                UpdateAutoSyncInteractivity();
            }
        }
        else if (baseEvent is UIEvent_SetModeHardware
            || baseEvent is UIEvent_SetModeMedia)
        {
            EvaluateDisableIncompleteAutoStepper();
        }
    }

    private void EvaluateDisableIncompleteAutoStepper()
    {
        // Nothing happens unless an auto-home was started and the motor is still unsynchronized.
        if (autoSyncInProgress && !motor.synchronized)
        {
            motor.SetLive(false);
            autoSyncInProgress = false;
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(motor, false));

            // The explanatory modal appears only while serial comms and the motor's controller are
            // both live.
            if (SerialCommsManager.Instance.live && motor.serialController.IsLive)
            {
                GenericModalData data = new GenericModalData(
                    "Auto Sync Not Complete",
                    "The selected stepper was auto synchronizing, but had not yet recieved the signal that it was complete. This stepper has been set back to not live.");
                EventsManager.Instance.SendEvent(new
                    UIEvent_ShowGenericModal(data));
            }
        }
    }

    /// <summary>
    /// Only steppers update the buttons; for other motors the buttons keep their state.
    /// </summary>
    private void UpdateAutoSyncInteractivity()
    {
        if(motor is Stepper)
        {
            switch ((motor as Stepper).validAutoSync)
            {
                case Stepper.ValidAutoSync.Both:
                    clockwiseAutoButton.desiredInteractableState = true;
                    counterClockwiseAutoButton.desiredInteractableState = true;
                    break;
                case Stepper.ValidAutoSync.Clockwise:
                    clockwiseAutoButton.desiredInteractableState = true;
                    counterClockwiseAutoButton.desiredInteractableState = false;
                    break;
                case Stepper.ValidAutoSync.CounterClockwise:
                    clockwiseAutoButton.desiredInteractableState = false;
                    counterClockwiseAutoButton.desiredInteractableState = true;
                    break;
                case Stepper.ValidAutoSync.None:
                    clockwiseAutoButton.desiredInteractableState = false;
                    counterClockwiseAutoButton.desiredInteractableState = false;
                    break;
            }
        }
        

    }

}
