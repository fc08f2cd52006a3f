/*
 * Menu spawner whose event handler ignores every event.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;

public class MenuSpawner_InputBlock : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        return;
    }
}
