/*
 * Shows or hides the control scheme selection panel in response to mode, selection and editing
 * events. Each time, it toggles the layout element's ignoreLayout so a hidden panel takes no space
 * in the layout. The panel is left out of the layout from Awake on. The base HandleEvent runs
 * after this class's own handling.
 */
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using UnityEngine.UI;
using JalveVio.Bottango.UI;
using System.Collections.Generic;

public class ControlSchemeSelectionPanelSpawner : BaseMenuSpawner
{
    [SerializeField] LayoutElement layoutElement = null;

    protected override void Awake()
    {
        base.Awake();
        layoutElement.ignoreLayout = true;
    }
    public override void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_SetModeAnimate)
        {
            // When Animate mode is entered, the panel is shown if nothing is selected or if at
            // least one selected part is not an IColorableAnimatable. If every selected part is
            // colorable, the panel is left as it was.
            List<ISelectable> selectedParts = StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection;
            if (selectedParts.Count == 0)
            {
                layoutElement.ignoreLayout = false;
                Show();
            }
            else
            {
                bool someNotColorOrPos = false;
                // The loop does not stop at the first match, but the flag only ever goes from
                // false to true, so the result is the same.
                foreach (var selection in selectedParts)
                {
                    if (!(selection is IColorableAnimatable))
                    {
                        someNotColorOrPos = true;
                    }
                }
                if (someNotColorOrPos)
                {
                    layoutElement.ignoreLayout = false;
                    Show();
                }
            }
        }
        else if (baseEvent is UIEvent_ControlMapEditingEnded) //if in animate mode, show this again for controller type updates
        {
            if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
            {
                layoutElement.ignoreLayout = false;
                Show();
            }
        }
        else if (baseEvent is UIEvent_AnimationColorPanelVisibilityChanged colorEvent)
        {
            // The panel is hidden while the animation color panel is open and shown again when
            // that panel closes.
            if (colorEvent.show)
            {
                layoutElement.ignoreLayout = true;
                Hide();
            }
            else
            {
                layoutElement.ignoreLayout = false;
                Show();
            }
        }
        else if (baseEvent is UIEvent_SetModeConfigure || 
                 baseEvent is UIEvent_SetModeMedia || 
                 baseEvent is UIEvent_SetModeHardware ||
                 baseEvent is UIEvent_ControlMapEditingBegan)
        {
            // Switching to configure, media or hardware mode, or starting to edit a control map,
            // hides the panel.
            layoutElement.ignoreLayout = true;
            Hide();
        }
        // The base class handles the event after the panel's visibility has been decided.
        base.HandleEvent(baseEvent);
    }
}
