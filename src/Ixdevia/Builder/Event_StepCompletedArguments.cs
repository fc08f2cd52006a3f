/*
 * Static relay announcing a completed step; Menu_NextStepButton casts it with the chapter's
 * current step, and CastEvent forwards that single arguments object to each handler on
 * onEventFired.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_StepCompleted
    {

        public static Action<Event_StepCompletedArguments> onEventFired;

        public static void CastEvent(Event_StepCompletedArguments arguments)
        {
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_StepCompletedArguments
    {
        public Event_StepCompletedArguments(BaseInstructionStep step)
        {
            this.currentStep = step;
        }

        public BaseInstructionStep currentStep;
    }
}
