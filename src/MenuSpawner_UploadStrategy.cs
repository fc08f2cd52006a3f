/*
 * Opens the board upload choice menu for the controller carried by the start event. It hides the
 * menu when the user cancels or picks a firmware upload type, both of which the menu itself sends.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using JalveVio.Bottango.UI;
using UnityEngine;

public class MenuSpawner_UploadStrategy : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        UIEvent_BeginSelectArduinoUploadType eventBeginSelectArduinoUploadType = baseEvent as UIEvent_BeginSelectArduinoUploadType;
        if (eventBeginSelectArduinoUploadType != null)
        {
            Show(true);
            (clone as Menu_UploadStrategy).Configure(eventBeginSelectArduinoUploadType.controller);
        }

        if (baseEvent is UIEvent_CancelSelectArduinoUploadType
            || baseEvent is UIEvent_SelectedDriverFirmwareUploadType)
        {
            Hide(true);
        }
    }
}
