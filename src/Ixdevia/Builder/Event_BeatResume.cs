/*
 * Static event with no payload: CastEvent calls the handlers on onEventFired synchronously, in the
 * order they were attached, and is a no-op with none.
 */
using System;
using UnityEngine;

namespace Ixdevia.Builder
{
    public static class Event_BeatResume
    {

        public static Action<Event_BeatResumeArguments> onEventFired;

        public static void CastEvent(Event_BeatResumeArguments arguments)
        {
            onEventFired?.Invoke(arguments);
        }
    }

    public class Event_BeatResumeArguments
    {
    }
}
