/*
 * Shows the help menu on UIEvent_ShowHelpModal and hides it on UIEvent_HideHelpModal, after the
 * base spawner has handled the event.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

public class MenuSpawner_HelpMenu : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowHelpModal)
        {
            Show(true);
        }
        else if (baseEvent is UIEvent_HideHelpModal)
        {
            Hide(true);
        }
    }
}
