/*
 * Payload-free BaseEvent subclass; responders act on its type alone.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_ShowTabInspector : BaseEvent
    {
        public UIEvent_ShowTabInspector()
        { }
    }
}
