// Stand-in for the Unity engine: a recorded animation asset (its length, loop setting and events, and the float curves an Animator playing it applies).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>One curve: the float field it animates, on the component of that type at the path.</summary>
        internal sealed class Binding
        {
            public string relativePath;
            public Type type;
            public string propertyName;
            public AnimationCurve curve;
        }

        private readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        internal readonly List<Binding> curves = new List<Binding>();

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

        /// <summary>Animates the named float field of the component of that type on the object at the path below the animated one ("" for itself).</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.Add(new Binding { relativePath = relativePath, type = type, propertyName = propertyName, curve = curve });
        }
    }
}
