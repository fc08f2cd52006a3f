/*
 * Static relay for stepping back: CastEvent passes every handler on onEventFired an arguments
 * object holding both the current step and the previous step, and the null check makes a cast with
 * no subscribers a no-op.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_StepBack
    {


        public static Action<Event_StepBackArguments> onEventFired;

        public static void CastEvent(Event_StepBackArguments arguments)
        {
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_StepBackArguments
    {
        public Event_StepBackArguments(BaseInstructionStep currentStep, BaseInstructionStep previousStep)
        {
            this.currentStep = currentStep;
            this.previousStep = previousStep;
        }

        public BaseInstructionStep currentStep;
        public BaseInstructionStep previousStep;
    }

}
