/*
 * Shows and hides the tutorial overlay in answer to its show and hide events.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

public class MenuSpawner_TutorialOverlay : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowTutorialOverlay evt)
        {
            // The spawned clone is configured with the event's sequence only after Show, so the
            // overlay starts at step 0 of that sequence.
            Show(true);
            (clone as Menu_TutorialOverlay).Configure(evt.sequence);
        }
        else if (baseEvent is UIEvent_HideTutorialOverlay)
        {
            Hide(true);
        }
    }
}
