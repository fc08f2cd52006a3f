/*
 * Opens the driver connection type modal when its show event arrives and hides it on the matching
 * hide event. Right after Show, it passes the event's controller to Configure on clone.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using JalveVio.Bottango.UI;
using UnityEngine;

public class MenuSpawner_DriverConnectionModal : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        UIEvent_ShowDriverConnectionTypeModal eventShowDriverConnectionType = baseEvent as UIEvent_ShowDriverConnectionTypeModal;
        if (eventShowDriverConnectionType != null)
        {
            Show(true);
            (clone as DriverConnectionTypeModal).Configure(eventShowDriverConnectionType.controller);
        }

        if (baseEvent is UIEvent_HideDriverConnectionTypeModal)
        {
            Hide(true);
        }
    }
}
