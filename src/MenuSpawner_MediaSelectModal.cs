using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// Opens the media select modal with what its show event carries, and closes it on the hide event.
/// </summary>
public class MenuSpawner_MediaSelectModal : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowMediaSelectModal showEvent)
        {
            // Show creates the clone, so it comes before the clone is configured.
            Show(true);
            (clone as Menu_MediaSelectModal).Configure(showEvent);
        }
        else if (baseEvent is UIEvent_HideMediaSelectModal)
        {
            Hide(true);
        }
    }
}
