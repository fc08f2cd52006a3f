/*
 * Static event with no payload: CastEvent invokes every handler attached to onEventFired
 * synchronously and does nothing when none are attached.
 */
using System;
using UnityEngine;

namespace Ixdevia.Builder
{
    public static class Event_BeatPause
    {
        public static Action<Event_BeatPauseArguments> onEventFired;

        public static void CastEvent(Event_BeatPauseArguments arguments)
        {
            onEventFired?.Invoke(arguments);
        }
    }

    public class Event_BeatPauseArguments
    {
    }
}
