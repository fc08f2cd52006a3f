/*
 * Data-free BaseEvent subclass; responders react to its type alone.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_FileBrowswerOpened : BaseEvent
    {
        public UIEvent_FileBrowswerOpened()
        { }
    }
}
