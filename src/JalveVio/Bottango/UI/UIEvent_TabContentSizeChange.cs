/*
 * Event carrying one float, newSize, fixed at construction through a get-only property.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_TabContentSizeChange : BaseEvent
    {
        public float newSize { get; }

        public UIEvent_TabContentSizeChange(float newSize)
        {
            this.newSize = newSize;
        }
    }
}
