/*
 * Static relay for the pointer moving over a selectable component: CastEvent delivers an arguments
 * object naming that component to every handler on onEventFired, and does nothing when none is
 * attached.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_SelectableComponentMouseOver
    {

        public static Action<Event_SelectableComponentMouseOverArguments> onEventFired;

        public static void CastEvent(Event_SelectableComponentMouseOverArguments arguments)
        {
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_SelectableComponentMouseOverArguments
    {


        public Event_SelectableComponentMouseOverArguments(SelectableComponent selectableComponent)
        {
            this.selectableComponent = selectableComponent;
        }

        public SelectableComponent selectableComponent;
    }

}
