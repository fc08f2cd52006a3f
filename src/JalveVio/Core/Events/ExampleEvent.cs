/*
 * Same static event pattern, carrying two integer fields. CastEvent calls every subscribed handler
 * and skips the call when none is attached.
 */
using System;

namespace JalveVio.Core.Events
{
    public static class ExampleEvent
    {
        public static Action<ExampleEventArguments> onExampleEvent;

        public static void CastEvent(ExampleEventArguments arguments)
        {
            if (onExampleEvent != null)
            {
                onExampleEvent(arguments);
            }            
        }
    }

   public class ExampleEventArguments
   {
        public int myArg1;
        public int myArg2;

        public ExampleEventArguments()
        {

        }
    }

}
