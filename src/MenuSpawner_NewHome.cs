using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// Shows the home screen on its show event, and hides it once a project is new or opened.
/// </summary>
public class MenuSpawner_NewHome : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowHome)
        {
            Show(true);
        }
        else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
        {
            Hide(true);
        }
    }
}
