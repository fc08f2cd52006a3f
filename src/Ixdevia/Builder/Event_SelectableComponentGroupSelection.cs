/*
 * Static relay announcing that a group of selectable components was selected; CastEvent forwards
 * one arguments object to every handler on onEventFired.
 */
using System.Collections.Generic;
using Ixdevia;
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_SelectableComponentGroupSelection
    {

        public static Action<Event_SelectableComponentGroupSelectionArguments> onEventFired;

        public static void CastEvent(Event_SelectableComponentGroupSelectionArguments arguments)
        {
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_SelectableComponentGroupSelectionArguments
    {


        public Event_SelectableComponentGroupSelectionArguments(List<SelectableComponent> components)
        {
            // Stores the caller's list reference, not a copy, so handlers see any later changes
            // made to that list.
            this.components = components;
        }

        public List<SelectableComponent> components;
    }

}
