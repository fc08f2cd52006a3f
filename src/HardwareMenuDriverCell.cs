/*
 * Shows one driver entry in the hardware menu list and handles selection. Clicking sends a
 * controller-selected event instead of changing state directly. Every cell, this one included,
 * then reacts to that event by switching its selected transition on or off. The name label follows
 * both direct rename events and rename commands that are applied or undone.
 */
using CalveVan;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using JalveVio.Bottango;

public class HardwareMenuDriverCell : MonoBehaviour, IEventResponder
{
    public TransitionableObject selectedTransition;
    public TextMeshProUGUI controllerName;
    public ControllerStatusIndicator controllerStatusIndicator;

    private bool selected;
    private SerialController serialController;
    /// <summary>
    /// Becomes true once this cell has handled any controller-selected event; HandleClick uses it
    /// to choose its logic.
    /// </summary>
    private bool initialBuild;

    void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnEnable()
    {
        controllerStatusIndicator.Refresh();
    }

    void OnDestroy()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void Configure(SerialController controller)
    {
        serialController = controller;
        controllerName.text = SerialCommsManager.Instance.GetMetaDataForController(serialController).Name;
        controllerStatusIndicator.Configure(controller);
        // A newly configured cell always starts unselected, whatever the current selection.
        selectedTransition.TransitionTo("unselected", false);
        selected = false;
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ControllerNameChanged nameChange && nameChange.controller == serialController)
        {
            // The label takes its text from the event's Name field instead of reading the
            // controller again.
            controllerName.text = nameChange.Name;
        }
        else if (baseEvent is UIEvent_ControllerSelected selectEvent)
        {
            // A transition runs only when the state actually changes, so repeated events do not
            // restart the animation.
            if (selectEvent.controller == serialController && !selected)
            {
                SetSelected(true);
            }
            else if (selectEvent.controller != serialController && selected)
            {
                SetSelected(false);
            }
            initialBuild = true;
        }
        else if(baseEvent is UIEvent_UndoStackChanged undoEvent)
        {
            // For rename commands aimed at this controller, applying shows newName and reverting
            // shows oldName, so the label tracks undo and redo.
            if(undoEvent.commandState is SerialControllerNameChangedCommandState nameChangedCommand && nameChangedCommand.controller == serialController)
            {
                if(undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                {
                    controllerName.text = (undoEvent.commandState as SerialControllerNameChangedCommandState).newName;
                }
                else if (undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                {
                    controllerName.text = (undoEvent.commandState as SerialControllerNameChangedCommandState).oldName;
                }
            }
        }
    }

    public void HandleClick()
    {
        // Once a selection exists and this cell has seen one, clicking sends a new selection only
        // if another controller is selected. Before that, a click selects this controller unless
        // it is the default. For example, the first click on the default driver does nothing.
        UIEvent_ControllerSelected lastSelected = EventsManager.Instance.GetLastSentEvent<UIEvent_ControllerSelected>();
        if(lastSelected != null && initialBuild)
        {
            if(lastSelected.controller != serialController)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(serialController));
            }
        }
        else if(serialController != SerialCommsManager.Instance.GetDefaultController())
        {
            EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(serialController));
        }
    }

    public void SetSelected(bool shouldBeSelected)
    {
        if(shouldBeSelected)
        {
            selectedTransition.TransitionTo("selected");
            selected = true;
        }
        else
        {
            selectedTransition.TransitionTo("unselected");
            selected = false;
        }
    }
}
