/*
 * Shows this menu on UIEvent_SetModeHardware and hides it on the configure, animate or media mode
 * events. Every event, handled or not, is then passed on to BaseMenuSpawner.HandleEvent.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class HardwareMenuSpawner : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_SetModeHardware eSetMode:
                Show(true);
                break;
            case UIEvent_SetModeConfigure _:
            case UIEvent_SetModeAnimate _:
            case UIEvent_SetModeMedia _:
                Hide(true);
                break;
        }

        base.HandleEvent(baseEvent);
    }
}
