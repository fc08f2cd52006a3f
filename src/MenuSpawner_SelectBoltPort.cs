/*
 * Shows the port selection modal when its show event arrives and hides it on the hide event; no
 * data is passed to the panel.
 */
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using JalveVio.Bottango.UI;
using UnityEngine;

public class MenuSpawner_SelectBoltPort : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_HideBoltConnectionPortModal)
        {
            Hide(true);
        }
        else if (baseEvent is UIEvent_ShowBoltConnectionPortModal)
        {
            Show(true);        
        }
    }
}
