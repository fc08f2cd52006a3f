/*
 * Static relay for chapter-list clicks: handlers are added to onEventFired, and CastEvent passes
 * one arguments object holding the clicked component's details to each handler in the order they
 * were added.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_SelectableComponentChapterListClick
    {

        public static Action<Event_SelectableComponentChapterListClickArguments> onEventFired;

        public static void CastEvent(Event_SelectableComponentChapterListClickArguments arguments)
        {
            // A delegate with no handlers is null, so casting with no subscribers does nothing.
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_SelectableComponentChapterListClickArguments
    {


        public Event_SelectableComponentChapterListClickArguments(SelectableComponentDetails componentDetails)
        {
            this.componentDetails = componentDetails;
        }

        public SelectableComponentDetails componentDetails;
    }

}
