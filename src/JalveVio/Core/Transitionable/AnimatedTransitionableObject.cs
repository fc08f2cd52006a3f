using System;
using System.Collections.Generic;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.Utility;
using UnityEngine;

namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// Transitionable drawn by animation clips, one per state. A state's clip runs its length in
    /// game time; the animation responders on this GameObject and its parents are told when it
    /// starts, when it passes each of its named events, and when it ends. A hide plays the outro
    /// clip instead when one is set.
    /// </summary>
    public class AnimatedTransitionableObject : TransitionableObject
    {
        [Serializable]
        public class ClipEvent
        {
            public float time;
            public string name;
        }

        [Serializable]
        public class AnimatedState
        {
            public string name;
            public AnimationClip clip;
            public List<ClipEvent> events = new List<ClipEvent>();
        }

        [SerializeField] private List<AnimatedState> states = new List<AnimatedState>();
        [SerializeField] private Animation animationComponent;

        private AnimationClip outroClip;
        private readonly List<DelayedCallManager.Call> scheduled = new List<DelayedCallManager.Call>();

        public void SetOutroClip(AnimationClip clip)
        {
            outroClip = clip;
        }

        protected override void PlayTransition(string state, bool animated, Action onComplete)
        {
            CancelScheduled();
            AnimatedState animatedState = states.Find(s => s.name == state);
            AnimationClip clip = state == HIDE && outroClip != null ? outroClip : animatedState?.clip;
            if (clip == null)
            {
                base.PlayTransition(state, animated, onComplete);
                return;
            }

            List<ClipEvent> events = clip == animatedState?.clip ? animatedState.events : new List<ClipEvent>();
            if (animationComponent != null)
            {
                animationComponent.clip = clip;
                animationComponent.Play();
            }
            Tell<IAnimationEventResponder_Started>(r => r.OnAnimationStarted(clip));

            Action end = () =>
            {
                Tell<IAnimationEventResponder_Ended>(r => r.OnAnimationEnded(clip));
                onComplete();
            };

            // Without animation the clip jumps to its end, still passing its events in order.
            if (!animated)
            {
                foreach (ClipEvent clipEvent in events)
                {
                    Tell<IAnimationEventResponder_Event>(r => r.OnAnimationEvent(clip, clipEvent.name));
                }
                end();
                return;
            }

            foreach (ClipEvent clipEvent in events)
            {
                scheduled.Add(DelayedCallManager.Instance.DelayedCall(clipEvent.time,
                    () => Tell<IAnimationEventResponder_Event>(r => r.OnAnimationEvent(clip, clipEvent.name))));
            }
            scheduled.Add(DelayedCallManager.Instance.DelayedCall(clip.length, end));
        }

        private void Tell<T>(Action<T> call)
        {
            if (this == null)
            {
                return;
            }
            foreach (T responder in GetComponentsInParent<T>(true))
            {
                call(responder);
            }
        }

        private void CancelScheduled()
        {
            foreach (DelayedCallManager.Call call in scheduled)
            {
                DelayedCallManager.Instance.CancelCall(call);
            }
            scheduled.Clear();
        }

        private void OnDestroy()
        {
            if (scheduled.Count > 0)
            {
                CancelScheduled();
            }
        }
    }
}
