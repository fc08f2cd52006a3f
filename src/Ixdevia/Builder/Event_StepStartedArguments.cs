/*
 * Static relay announcing a started step together with its index; Menu_NextStepButton resets its
 * button state from it, and Menu_StepSelection uses stepIndex directly as the dropdown value.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_StepStarted
    {
        /// <summary>
        /// Named onEvent_StepStarted, so subscribers attach to this field rather than onEventFired.
        /// </summary>
        public static Action<Event_StepStartedArguments> onEvent_StepStarted;

        public static void CastEvent(Event_StepStartedArguments arguments)
        {
            if (onEvent_StepStarted != null)
            {
                onEvent_StepStarted(arguments);
            }
        }
    }

    public class Event_StepStartedArguments
    {
        public Event_StepStartedArguments(BaseInstructionStep step, int stepIndex)
        {
            this.step = step;
            this.stepIndex = stepIndex;
        }

        public BaseInstructionStep step;
        public int stepIndex;

    }
}
