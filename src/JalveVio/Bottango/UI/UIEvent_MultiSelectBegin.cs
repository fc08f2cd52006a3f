/*
 * Payload-free BaseEvent subclass; responders act on its type alone.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_MultiSelectBegin : BaseEvent
    {
        public UIEvent_MultiSelectBegin()
        { }
    }
}
