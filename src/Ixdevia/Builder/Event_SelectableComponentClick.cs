/*
 * Static relay for clicks on a selectable component: CastEvent hands every handler attached to
 * onEventFired the same arguments object, which pairs the clicked component with a
 * chapterListBlocked flag passed through unchanged.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_SelectableComponentClick
    {

        public static Action<Event_SelectableComponentClickArguments> onEventFired;

        public static void CastEvent(Event_SelectableComponentClickArguments arguments)
        {
            // Guards against invoking a null delegate when nothing has subscribed.
            if (onEventFired != null)
            {
                onEventFired(arguments);
            }
        }
    }

    public class Event_SelectableComponentClickArguments
    {
        public Event_SelectableComponentClickArguments(SelectableComponent selectableComponent, bool chapterListBlocked)
        {
            this.selectableComponent = selectableComponent;
            this.chapterListBlocked = chapterListBlocked;
        }

        public SelectableComponent selectableComponent;
        public bool chapterListBlocked;
    }

}
