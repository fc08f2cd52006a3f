/*
 * Declares a media dispatcher whose activation override only calls the base implementation.
 */
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class UIEventsDispatcher_Media : UIEventsDispatcher
{
    public override void SetThisDispatcherActive()
    {
        base.SetThisDispatcherActive();
    }
}
