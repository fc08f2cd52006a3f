using System;
using UnityEngine;

namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// An object with named visual states. Every one has "show" and "hide"; other names ("selected",
    /// "reverse" ...) are states its subclass knows how to draw. This base changes state at once;
    /// subclasses animate the change by overriding PlayTransition. A finished hide deactivates the
    /// GameObject unless IgnoreNextSetInactive was called before it.
    /// </summary>
    public class TransitionableObject : MonoBehaviour
    {
        public const string SHOW = "show";
        public const string HIDE = "hide";

        [SerializeField] protected bool deactivateOnHide = true;

        protected string currentState;
        private bool ignoreNextSetInactive;
        private int transitionId;

        /// <summary>
        /// Before any transition the state follows whether the GameObject is active.
        /// </summary>
        public string CurrentState
        {
            get { return currentState ?? (gameObject.activeSelf ? SHOW : HIDE); }
        }

        public bool IsShown()
        {
            return CurrentState != HIDE;
        }

        public virtual void Show(bool animated = true, Action onComplete = null)
        {
            TransitionTo(SHOW, animated, onComplete);
        }

        public virtual void Hide(bool animated = true, Action onComplete = null)
        {
            TransitionTo(HIDE, animated, onComplete);
        }

        /// <summary>
        /// The next hide to finish leaves the GameObject active, e.g. a highlight that only fades.
        /// </summary>
        public void IgnoreNextSetInactive()
        {
            ignoreNextSetInactive = true;
        }

        /// <summary>
        /// Any state but "hide" activates the GameObject first. A transition started before this one
        /// finishes is dropped: its onComplete never runs.
        /// </summary>
        public void TransitionTo(string state, bool animated = true, Action onComplete = null)
        {
            currentState = state;
            int id = ++transitionId;
            if (state != HIDE && !gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            PlayTransition(state, animated, () =>
            {
                if (id != transitionId || this == null)
                {
                    return;
                }
                if (state == HIDE)
                {
                    if (ignoreNextSetInactive)
                    {
                        ignoreNextSetInactive = false;
                    }
                    else if (deactivateOnHide)
                    {
                        gameObject.SetActive(false);
                    }
                }
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Draws the change to state and calls onComplete once it is drawn; here at once.
        /// </summary>
        protected virtual void PlayTransition(string state, bool animated, Action onComplete)
        {
            onComplete();
        }
    }
}
