/*
 * Static relay whose arguments pair a step with its nextStep; MenuSpawner_ProceduralSubbeats and
 * MenuSpawner_StepText subscribe to it and hide their menus when it fires.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_StepCompletedClear
    {


        public static Action<Event_StepCompletedClearArguments> onEventFired;

        public static void CastEvent(Event_StepCompletedClearArguments arguments)
        {
            // A relay with no handlers is a null delegate, so the check skips the call.
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_StepCompletedClearArguments
    {
        public Event_StepCompletedClearArguments(BaseInstructionStep step, BaseInstructionStep nextStep)
        {
            this.step = step;
            this.nextStep = nextStep;
        }

        public BaseInstructionStep step;
        public BaseInstructionStep nextStep;
    }
}
