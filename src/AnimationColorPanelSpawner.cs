/*
 * Shows and hides the animation color panel in response to events, and toggles its LayoutElement
 * so that a hidden panel takes no room in its parent layout.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;


public class AnimationColorPanelSpawner : BaseMenuSpawner
{
    [SerializeField]
    private LayoutElement layoutElement;

    protected override void Awake()
    {
        base.Awake();
        // Stays out of the layout until a visibility event asks for the panel.
        layoutElement.ignoreLayout = true;
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationColorPanelVisibilityChanged)
        {
            UIEvent_AnimationColorPanelVisibilityChanged visibilityEvent = baseEvent as UIEvent_AnimationColorPanelVisibilityChanged;
            if (visibilityEvent.show)
            {
                layoutElement.ignoreLayout = false;
                Show(true);
            }
            else
            {
                layoutElement.ignoreLayout = true;
                Hide(true);
            }
        }
        else if (baseEvent is UIEvent_SetModeMedia ||
            baseEvent is UIEvent_SetModeConfigure ||
            baseEvent is UIEvent_SetModeHardware ||
            baseEvent is UIEvent_ControlMapEditingBegan)
        {
            // Switching to media, configure or hardware mode, or starting control map editing,
            // hides the panel.
            layoutElement.ignoreLayout = true;
            Hide(true);
        }

        // Base handling runs after the panel's own show or hide.
        base.HandleEvent(baseEvent);
    }
}
