/*
 * Shows the control input selection modal on its show event and configures the spawned menu with
 * the event's edit instance. The hide event hides the modal. Show runs even when the modal is
 * already shown.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class MenuSpawner_ControlInputSelectionModal : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_ShowControlInputSelectionModal showEvent)
        {
            Show(true);
            (clone as Menu_ControlInputSelectionModal).Configure(showEvent.editInstance);
        }
        else if (baseEvent is UIEvent_HideControlInputSelectionModal hideEvent)
        {
            Hide(true);
        }
    }
}
