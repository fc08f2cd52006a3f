/*
 * Shows the control scheme modal on its show event only while the dispatcher is in Animate mode,
 * and hides it on its hide event in any mode.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;

public class ControlSchemeModalSpawner : BaseMenuSpawner {

    public override void HandleEvent(BaseEvent baseEvent) {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowEditControlSchemeModal) {
            if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate) {
                Show(true);
            }
        } else if (baseEvent is UIEvent_HideEditControlSchemeModal) {
            Hide(true);
        }
    }
}
