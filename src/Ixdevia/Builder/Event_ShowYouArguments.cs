/*
 * Static relay that carries two flags, show and flash, to every handler on onEventFired; the flags
 * are get-only properties set in the constructor, so an arguments object cannot change after it is
 * cast.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_ShowYou
    {

        public static Action<Event_ShowYouArguments> onEventFired;

        public static void CastEvent(Event_ShowYouArguments arguments)
        {
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_ShowYouArguments
    {
        public bool show { get; }
        public bool flash { get; }

        public Event_ShowYouArguments(bool show, bool flash)
        {
            this.show = show;
            this.flash = flash;
        }
    }

}
