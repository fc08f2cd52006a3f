/*
 * Shows or hides the external time settings modal, animated, when its matching show or hide event
 * arrives.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

public class MenuSpawner_ExternalTimeSettings : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowExternalTimeSettingsModal)
        {
            Show(true);
        }
        else if (baseEvent is UIEvent_HideExternalTimeSettingsModal)
        {
            Hide(true);
        }
    }
}
