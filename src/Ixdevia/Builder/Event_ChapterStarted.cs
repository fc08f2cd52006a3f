/*
 * Static event announcing that a chapter has started. CastEvent synchronously calls all handlers
 * attached to onEventFired, passing the chapter in its arguments, and does nothing when nothing is
 * attached.
 */
using System;
using UnityEngine;

namespace Ixdevia.Builder
{
    public static class Event_ChapterStarted
    {
        public static Action<Event_ChapterStartedArguments> onEventFired;

        public static void CastEvent(Event_ChapterStartedArguments arguments)
        {
            onEventFired?.Invoke(arguments);
        }
    }

    public class Event_ChapterStartedArguments
    {
        public InstructionChapter chapter;

        public Event_ChapterStartedArguments(InstructionChapter chapter)
        {
            this.chapter = chapter;
        }
    }
}
