/*
 * Shows and hides a control-map configuration panel in response to UI events. While the panel is
 * hidden its layout element ignores layout, so it takes no space. A show event while the panel is
 * already shown is ignored. Otherwise it shows the panel and configures the spawned panel with the
 * event's control map.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class ControlSchemeMapConfigurationPanelSpawner : BaseMenuSpawner
{
    [SerializeField] private LayoutElement layoutElement;
    protected override void Awake()
    {
        base.Awake();
        layoutElement.ignoreLayout = true;
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if(baseEvent is UIEvent_ShowControlMapConfiguration showEvent)
        {
            if(!IsShown)
            {
                layoutElement.ignoreLayout = false;
                Show(true);
                (clone as ControlSchemeMapConfigurationPanel).Configure(showEvent.controlMap);
            }
        }
        else if(baseEvent is UIEvent_HideControlMapConfiguration hideEvent)
        {
            Hide(true);
            layoutElement.ignoreLayout = true;
        }
    }
}
