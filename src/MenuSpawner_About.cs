using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// Shows the about screen (the supporters list) on its show event; its close button calls Hide.
/// </summary>
public class MenuSpawner_About : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowAbout)
        {
            Show(true);
        }
    }
}
