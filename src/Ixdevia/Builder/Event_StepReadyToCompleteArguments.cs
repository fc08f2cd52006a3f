/*
 * Static relay carrying the step that is ready to complete; Menu_NextStepButton subscribes to it
 * to switch into its ready look.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_StepReadyToComplete
    {

        /// <summary>
        /// Named onEvent_StepReadyToComplete rather than onEventFired, so subscribers must attach
        /// to this name.
        /// </summary>
        public static Action<Event_StepReadyToCompleteArguments> onEvent_StepReadyToComplete;

        public static void CastEvent(Event_StepReadyToCompleteArguments arguments)
        {
            if (onEvent_StepReadyToComplete != null)
            {
                onEvent_StepReadyToComplete(arguments);
            }
        }
    }

    public class Event_StepReadyToCompleteArguments
    {
        public Event_StepReadyToCompleteArguments(BaseInstructionStep step)
        {
            this.step = step;
        }

        public BaseInstructionStep step;
    }
}
