using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// Shows the what's new notes on their show event and hides them when they are dismissed.
/// </summary>
public class MenuSpawner_WhatsNew : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowWhatsNew)
        {
            Show(true);
        }
        else if (baseEvent is UIEvent_DismissWhatsNew)
        {
            Hide(true);
        }
    }
}
