/*
 * Shows the export menu on UIEvent_ShowExportModal and hides it on UIEvent_HideExportModal, then
 * always passes the event to the base handler.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

public class AnimationExportMenuSpawner : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ShowExportModal)
            Show(true);
        else if (baseEvent is UIEvent_HideExportModal)
            Hide(true);
        base.HandleEvent(baseEvent);
    }
}
