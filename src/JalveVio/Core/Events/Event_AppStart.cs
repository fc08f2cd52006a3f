/*
 * Static event hub: handlers subscribe to onEvent_AppStart, and CastEvent invokes them with the
 * given arguments, doing nothing when no handler is attached.
 */
using System;

namespace JalveVio.Core.Events
{
    public static class Event_AppStart
    {
        public static Action<Event_AppStartArguments> onEvent_AppStart;

        public static void CastEvent(Event_AppStartArguments arguments)
        {
            if (onEvent_AppStart != null)
            {
                onEvent_AppStart(arguments);
            }            
        }
    }

    public class Event_AppStartArguments
    {   
        public Event_AppStartArguments()
        {
        }
    }
}
