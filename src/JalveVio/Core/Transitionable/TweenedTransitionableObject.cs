using System;
using System.Collections.Generic;
using JalveVio.Core.CoreAnimation;
using UnityEngine;

namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// Transitionable drawn by tweeners: "show" plays the main tweener forward and "hide" plays it
    /// back. Other states name a tweener and a direction of their own.
    /// </summary>
    public class TweenedTransitionableObject : TransitionableObject
    {
        [Serializable]
        public class TweenedState
        {
            public string name;
            public DirtyCoreTweener tweener;
            public bool forward = true;
        }

        [SerializeField] private DirtyCoreTweener tweener;
        [SerializeField] private List<TweenedState> states = new List<TweenedState>();

        protected override void PlayTransition(string state, bool animated, Action onComplete)
        {
            if (tweener == null)
            {
                tweener = GetComponent<DirtyCoreTweener>();
            }

            TweenedState named = states.Find(s => s.name == state);
            if (named != null && named.tweener != null)
            {
                named.tweener.Play(named.forward, onComplete, animated);
            }
            else if (tweener != null && (state == SHOW || state == HIDE))
            {
                tweener.Play(state == SHOW, onComplete, animated);
            }
            else
            {
                base.PlayTransition(state, animated, onComplete);
            }
        }
    }
}
