/*
 * Static relay whose arguments carry no data, so the cast itself is the request; CastEvent skips
 * the call when onEventFired has no handlers.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_SkipToNextSubBeat
    {

        public static Action<Event_SkipToNextSubBeatArguments> onEventFired;

        public static void CastEvent(Event_SkipToNextSubBeatArguments arguments)
        {
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_SkipToNextSubBeatArguments
    {
        public Event_SkipToNextSubBeatArguments()
        {

        }
    }

}
