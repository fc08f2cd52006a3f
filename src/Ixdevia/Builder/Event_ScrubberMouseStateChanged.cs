/*
 * Static event for scrubber mouse state changes: CastEvent invokes the handlers on onEventFired
 * synchronously, or nothing when none are attached.
 */
using System;
using UnityEngine;

namespace Ixdevia.Builder
{
    public static class Event_ScrubberMouseStateChanged
    {
        public static Action<Event_ScrubberMouseStateChangedArguments> onEventFired;

        public static void CastEvent(Event_ScrubberMouseStateChangedArguments arguments)
        {
            onEventFired?.Invoke(arguments);
        }
    }
}
