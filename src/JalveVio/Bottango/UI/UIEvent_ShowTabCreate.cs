/*
 * Empty BaseEvent subclass; only its type distinguishes it for responders.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_ShowTabCreate : BaseEvent
    {
        public UIEvent_ShowTabCreate()
        {
        }
    }
}
