using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// Follows the clip an Animator plays and tells the animation responders on this GameObject
    /// and its parents when it starts, when it passes each named event, and when it reaches its end.
    /// Each is told once per run of the clip; ResetClipInProgress lets them be told again.
    /// </summary>
    public class AnimationEventSenderMecanim : MonoBehaviour
    {
        [Serializable]
        public class ClipEvent
        {
            public float normalizedTime;
            public string name;
        }

        [SerializeField] private Animator animator;
        [SerializeField] private AnimationClip clip;
        [SerializeField] private List<ClipEvent> events = new List<ClipEvent>();

        private bool clipInProgress;
        private bool clipEnded;
        private float lastNormalizedTime;

        /// <summary>
        /// Forgets how far the clip got, e.g. after a jump, so start, events and end fire again.
        /// </summary>
        public void ResetClipInProgress()
        {
            clipInProgress = false;
            clipEnded = false;
        }

        private void Update()
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
                if (animator == null || clip == null)
                {
                    return;
                }
            }

            float normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            if (!clipInProgress || normalizedTime < lastNormalizedTime)
            {
                clipInProgress = true;
                clipEnded = false;
                lastNormalizedTime = Mathf.Min(normalizedTime, 0f);
                Tell<IAnimationEventResponder_Started>(r => r.OnAnimationStarted(clip));
            }

            foreach (ClipEvent clipEvent in events)
            {
                if (clipEvent.normalizedTime > lastNormalizedTime && clipEvent.normalizedTime <= normalizedTime)
                {
                    Tell<IAnimationEventResponder_Event>(r => r.OnAnimationEvent(clip, clipEvent.name));
                }
            }

            if (!clipEnded && normalizedTime >= 1f)
            {
                clipEnded = true;
                Tell<IAnimationEventResponder_Ended>(r => r.OnAnimationEnded(clip));
            }
            lastNormalizedTime = normalizedTime;
        }

        private void Tell<T>(Action<T> call)
        {
            foreach (T responder in GetComponentsInParent<T>(true))
            {
                call(responder);
            }
        }
    }
}
