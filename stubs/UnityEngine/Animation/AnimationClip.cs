// Stand-in for the Unity engine: a recorded animation asset (its length, loop setting and events; no curves are played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

        public bool legacy;
        public float length { get; set; } = 1f;

        public AnimationEvent[] events
        {
            get { return eventList.ToArray(); }
        }

        public void AddEvent(AnimationEvent animationEvent)
        {
            eventList.Add(animationEvent);
        }
    }
}
