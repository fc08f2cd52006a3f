/*
 * Static event announcing the end of a chapter. CastEvent synchronously passes the chapter and a
 * completed flag to every handler on onEventFired; the chapter-back, parts, selection and
 * component-info spawners all react to it.
 */
using System;
using UnityEngine;

namespace Ixdevia.Builder
{
    public static class Event_EndChapter
    {
        public static Action<Event_EndChapterArguments> onEventFired;

        public static void CastEvent(Event_EndChapterArguments arguments)
        {
            onEventFired?.Invoke(arguments);
        }
    }

    public class Event_EndChapterArguments
    {
        public InstructionChapter chapter;
        public bool completed;

        public Event_EndChapterArguments(InstructionChapter chapter, bool completed)
        {
            this.chapter = chapter;
            this.completed = completed;
        }
    }
}
