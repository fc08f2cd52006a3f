/*
 * Carries nothing beyond its type; derived from BaseEvent for responders.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_FileBrowswerClosed : BaseEvent
    {
        public UIEvent_FileBrowswerClosed()
        { }
    }
}
