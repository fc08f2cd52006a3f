/*
 * Shows the Pro Wireless setup menu on a UIEvent_SetUpProWireless and hides it on a
 * UIEvent_HideSetUpProWireless, after the base spawner has seen the event.
 */
using JalveVio.Core;
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

public class MenuSpawner_ProWirelessModal : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        switch (baseEvent)
        {
            case UIEvent_SetUpProWireless _:
                Show();
                break;
            case UIEvent_HideSetUpProWireless _:
                Hide();
                break;
        }
    }
}
