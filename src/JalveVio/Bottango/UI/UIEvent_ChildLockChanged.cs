/*
 * Event carrying one boolean, enabled, fixed at construction through a get-only property.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_ChildLockChanged : BaseEvent
    {
        public bool enabled { get; }

        public UIEvent_ChildLockChanged(bool enabled)
        {
            this.enabled = enabled;
        }
    }
}
