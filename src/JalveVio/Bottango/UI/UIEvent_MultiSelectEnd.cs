/*
 * Carries no data; responders match this BaseEvent subclass by type.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_MultiSelectEnd : BaseEvent
    {
        public UIEvent_MultiSelectEnd()
        { }
    }
}
