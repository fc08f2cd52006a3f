/*
 * Static relay carrying one step; MenuSpawner_ProceduralSubbeats listens to it and shows its
 * subbeat menu only when that step is an InstructionStep_ProceduralSubbeats. CastEvent does
 * nothing without subscribers.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_StepContentStarted
    {

        public static Action<Event_StepContentStartedArguments> onEventFired;

        public static void CastEvent(Event_StepContentStartedArguments arguments)
        {
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_StepContentStartedArguments
    {
        public Event_StepContentStartedArguments(BaseInstructionStep step)
        {
            this.step = step;
        }

        public BaseInstructionStep step;
    }
}
