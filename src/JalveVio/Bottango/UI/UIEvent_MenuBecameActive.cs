/*
 * Event carrying a System.Type in menuToSetActive, fixed at construction through a get-only
 * property.
 */
using System;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_MenuBecameActive : BaseEvent
    {
        public Type menuToSetActive { get; }

        public UIEvent_MenuBecameActive(Type menuToSetActive)
        {
            this.menuToSetActive = menuToSetActive;
        }
    }
}
