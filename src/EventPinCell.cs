/*
 * Edits a caster's hardware pin. Trigger casters use the pin field next to a high/low dropdown;
 * other casters use the plain pin field. A null HardwarePin means no pin is driven, and the drive
 * toggle switches between null and pin 0. Each committed change takes the caster out of live mode,
 * broadcasts UIEvent_EffectorLiveChanged with false and registers an undo entry. Draw picks the
 * visible group from the pin and the caster type, and HandleEvent redraws after undo or redo of a
 * pin or high/low change.
 */
using DG.Tweening;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine.UI;

using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class EventPinCell : BaseMenu
{
    [SerializeField]
    public GameObject pinInputParent = default;
    [SerializeField]
    public GameObject pinInputParentHighLow = default;
    [SerializeField]
    public StudioIntInputField pinInput = default;
    [SerializeField]
    public StudioIntInputField pinInputHighLow = default;
    [SerializeField]
    public JalveVioToggle drivePinToggle = default;
    [SerializeField]
    public TMP_Dropdown highLowDropdown = default;

    /// <summary>
    /// Kept for Draw and the handlers, which run after Configure returns.
    /// </summary>
    private EventCaster eventCaster;
    /// <summary>
    /// Both field branches share this slot; each focus start replaces it.
    /// </summary>
    private CustomEventPinChangedCommandState commandState;

    public void Configure(EventCaster eventCaster)
    {
        base.Configure();

        this.eventCaster = eventCaster;

        // Shared by both branches. It is reset to the current pin at each focus start.
        int? pinToEdit = null;

        // Only the matching field's handlers are wired, so the other field never commits.
        if (eventCaster is TriggerEventCaster)
        {

            //edit
            pinInputHighLow.Configure(() =>
            {
                // Getter: a null pin is shown as 0.
                return eventCaster.HardwarePin.HasValue ? eventCaster.HardwarePin.Value : 0;
            },
            (int val) =>
            {
                // Buffers the typed value; HardwarePin is written only at focus end.
                pinToEdit = val;
            },
            () =>
            {
                return null;
            },
            (ICommandState cs, int val) =>
            {
                return;
            });


            pinInputHighLow.OnFocusStart += () =>
            {
                pinToEdit = eventCaster.HardwarePin;
                // Built with the pin that was set before the edit; newPin is added on commit.
                commandState = new CustomEventPinChangedCommandState(eventCaster, eventCaster.HardwarePin);
            };

            pinInputHighLow.OnFocusEnd += () =>
            {
                if (pinInputHighLow.inputField.wasCanceled)
                {
                    // Clears the buffer on cancel; the next focus start reloads it.
                    pinToEdit = null;
                    return;
                }


                // Lifted nullable comparison: 3 against 3 commits nothing, while 3 against 5, or
                // null against a number, commits.
                if (eventCaster.HardwarePin != pinToEdit)
                {
                    eventCaster.HardwarePin = pinToEdit;
                    commandState.newPin = eventCaster.HardwarePin;
                    StudioUndo.Instance.RegisterCommandState(commandState);

                    // Live mode is turned off after any pin change, and listeners get the false
                    // state.
                    eventCaster.SetLive(false);
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, false));
                }
            };

            //direction
            highLowDropdown.SetValueWithoutNotify((eventCaster as TriggerEventCaster).fireIsHigh ? 0 : 1);
        }
        else
        {
            //edit
            pinInput.Configure(() =>
            {
                return eventCaster.HardwarePin.HasValue ? eventCaster.HardwarePin.Value : 0;
            },
            (int val) =>
            {
                pinToEdit = val;
            },
            () =>
            {
                return null;
            },
            (ICommandState cs, int val) =>
            {
                return;
            });

            pinInput.OnFocusStart += () =>
            {
                pinToEdit = eventCaster.HardwarePin;
                commandState = new CustomEventPinChangedCommandState(eventCaster, eventCaster.HardwarePin);
            };

            pinInput.OnFocusEnd += () =>
            {
                if (pinInput.inputField.wasCanceled)
                {
                    pinToEdit = null;
                    return;
                }


                if (eventCaster.HardwarePin != pinToEdit)
                {
                    eventCaster.HardwarePin = pinToEdit;
                    commandState.newPin = eventCaster.HardwarePin;
                    StudioUndo.Instance.RegisterCommandState(commandState);

                    eventCaster.SetLive(false);
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, false));
                }
            };
        }

        // Initial draw without animation.
        Draw(false);
    }

    private void Draw(bool animated)
    {
        // With no pin, both input groups are hidden and the drive toggle shows off.
        if (!eventCaster.HardwarePin.HasValue)
        {
            pinInputParent.SetActive(false);
            pinInputParentHighLow.SetActive(false);
            drivePinToggle.SetState(false, animated);
            return;
        }

        if(eventCaster is TriggerEventCaster)
        {
            pinInputParentHighLow.SetActive(true);
            pinInputParent.SetActive(false);
            // The dropdown is resynced here so an undone high/low change shows its restored value.
            highLowDropdown.SetValueWithoutNotify((eventCaster as TriggerEventCaster).fireIsHigh ? 0 : 1);
        }
        else
        {
            pinInputParent.SetActive(true);
            pinInputParentHighLow.SetActive(false);
        }
       
        drivePinToggle.SetState(true, animated);
    }

    public void SetDrivePin(bool on)
    {
        // The toggle already matches the pin state, so nothing changes and no undo entry is made.
        if (on && eventCaster.HardwarePin.HasValue)
        {
            return;
        }
        else if (!on && !eventCaster.HardwarePin.HasValue)
        {
            return;
        }

        // Captures the pin from before the toggle, for undo.
        CustomEventPinChangedCommandState cs = new CustomEventPinChangedCommandState(eventCaster, eventCaster.HardwarePin);

        if (on)
        {
            // Turning the pin on starts it at 0; turning it off sets it to null, which Draw treats
            // as no pin.
            eventCaster.HardwarePin = 0;
        }
        else
        {
            eventCaster.HardwarePin = null;
        }

        cs.newPin = eventCaster.HardwarePin;
        eventCaster.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, false));
        // Redraws at once to show or hide the pin field, then registers the undo entry.
        Draw(false);

        StudioUndo.Instance.RegisterCommandState(cs);
    }


    public void SetHighLow(int value)
    {
        // The command state gets both the current and the flipped value before fireIsHigh is
        // changed.
        CustomEventTriggerIsHighChangedCommandState cs = new CustomEventTriggerIsHighChangedCommandState(eventCaster, (eventCaster as TriggerEventCaster).fireIsHigh, !(eventCaster as TriggerEventCaster).fireIsHigh);

        (eventCaster as TriggerEventCaster).fireIsHigh = !(eventCaster as TriggerEventCaster).fireIsHigh;

        // As with pin edits, a direction change drops live mode and notifies listeners.
        eventCaster.SetLive(false);
        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, false));

        StudioUndo.Instance.RegisterCommandState(cs);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_UndoStackChanged)
        {
            UIEvent_UndoStackChanged eventAsUndo = baseEvent as UIEvent_UndoStackChanged;

            // Added entries are skipped because the cell already drew its own change; undo and
            // redo redraw with animation.
            if (StudioUndo.CommandStateIsOrContainsType<CustomEventPinChangedCommandState>(eventAsUndo.commandState))
            {
                if (eventAsUndo.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                {
                    Draw(true);
                }
            }

            // Draw also resyncs the high/low dropdown, so undoing a direction change updates it.
            if (StudioUndo.CommandStateIsOrContainsType<CustomEventTriggerIsHighChangedCommandState>(eventAsUndo.commandState))
            {
                if (eventAsUndo.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                {
                    Draw(true);
                }
            }
        }
    }
}
