/*
 * Static event announcing that a project has started. CastEvent synchronously hands the project,
 * inside its arguments, to every handler on onEventFired, and does nothing when none are attached.
 */
using System;
using UnityEngine;

namespace Ixdevia.Builder
{
    public static class Event_ProjectStarted
    {
        public static Action<Event_ProjectStartedArguments> onEventFired;

        public static void CastEvent(Event_ProjectStartedArguments arguments)
        {
            onEventFired?.Invoke(arguments);
        }
    }

    public class Event_ProjectStartedArguments
    {
        public InstructionProject project;

        public Event_ProjectStartedArguments(InstructionProject project)
        {
            this.project = project;
        }
    }
}
