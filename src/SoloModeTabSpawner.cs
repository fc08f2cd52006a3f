/*
 * Shows the solo mode tab when model solo mode is entered. It hides the tab when switching to
 * configure, animate, hardware or media mode, after the base handler has run.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class SoloModeTabSpawner : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_SetModeConfigure ||
            baseEvent is UIEvent_SetModeAnimate ||
            baseEvent is UIEvent_SetModeHardware ||
            baseEvent is UIEvent_SetModeMedia)
        {
            Hide(true);
        }
        else if (baseEvent is UIEvent_SetModeModelSolo)
        {
            Show(true);
        }
    }
}
