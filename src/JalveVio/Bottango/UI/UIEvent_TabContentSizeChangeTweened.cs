/*
 * Data-free BaseEvent subclass whose type is its only information.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_TabContentSizeChangeTweened : BaseEvent
    {
        public UIEvent_TabContentSizeChangeTweened()
        { }
    }
}
