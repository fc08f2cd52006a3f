/*
 * Declares a hardware UI event dispatcher that adds nothing to its base behavior.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class UIEventsDispatcher_Hardware : UIEventsDispatcher
{
}
