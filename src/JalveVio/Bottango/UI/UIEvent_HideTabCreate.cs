/*
 * Data-free BaseEvent subclass, so its type alone is the message.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_HideTabCreate : BaseEvent
    {
        public UIEvent_HideTabCreate()
        { }
    }
}
