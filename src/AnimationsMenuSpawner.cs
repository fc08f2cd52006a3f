/*
 * Shows the animations menu in Animate mode and hides it in the other modes and during control-map
 * editing. While hidden, the menu is removed from layout.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class AnimationsMenuSpawner : BaseMenuSpawner {

    [SerializeField]
    LayoutElement layoutElement;

    protected override void Awake() {
        base.Awake();
        // The menu starts hidden and ignored by layout until Animate mode is entered.
        layoutElement.ignoreLayout = true;
    }

    public override void HandleEvent(BaseEvent baseEvent) {
        if(baseEvent is UIEvent_SetModeAnimate) {
            layoutElement.ignoreLayout = false;
            Show(true);
        }else if(baseEvent is UIEvent_ControlMapEditingEnded) {
            // Control-map editing can end in any mode. The menu comes back only if the current
            // mode is still Animate.
            if(EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate) {
                layoutElement.ignoreLayout = false;
                Show(true);
            }
        }else if(baseEvent is UIEvent_SetModeConfigure ||
            baseEvent is UIEvent_SetModeMedia ||
            baseEvent is UIEvent_SetModeHardware ||
            baseEvent is UIEvent_ControlMapEditingBegan) {
            layoutElement.ignoreLayout = true;
            Hide(true);
        }

        base.HandleEvent(baseEvent);
    }

}
