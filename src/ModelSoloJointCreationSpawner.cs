/*
 * Shows the joint creation menu only in model solo mode. Awake keeps it out of layout, and
 * entering solo mode adds it to layout and shows it. Switching to media, configure, animate or
 * hardware mode hides it and removes it from layout again.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class ModelSoloJointCreationSpawner : BaseMenuSpawner
{
    [SerializeField] private LayoutElement layoutElement;
    protected override void Awake()
    {
        base.Awake();
        layoutElement.ignoreLayout = true;
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        // The base handler runs first for every event, before the mode checks below.
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_SetModeModelSolo)
        {
            layoutElement.ignoreLayout = false;
            Show(true);
        }
        else if (baseEvent is UIEvent_SetModeMedia ||
            baseEvent is UIEvent_SetModeConfigure ||
            baseEvent is UIEvent_SetModeAnimate ||
            baseEvent is UIEvent_SetModeHardware)
        {
            layoutElement.ignoreLayout = true;
            Hide(true);
        }
    }
}
