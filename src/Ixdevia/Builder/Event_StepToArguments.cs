/*
 * Static relay requesting a jump to another step; Menu_StepSelection casts it from its dropdown.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_StepTo
    {


        public static Action<Event_StepToArguments> onEventFired;

        public static void CastEvent(Event_StepToArguments arguments)
        {
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_StepToArguments
    {
        public Event_StepToArguments(BaseInstructionStep step, BaseInstructionStep currentStep)
        {
            // The first constructor argument is the target and is stored in nextStep; the second
            // is the step that is current when the event is cast.
            this.nextStep = step;
            this.currentStep = currentStep;
        }

        public BaseInstructionStep nextStep;
        public BaseInstructionStep currentStep;
    }
}
