using System;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Base of every menu, panel and inspector cell. It takes events from the moment it wakes
    /// until it begins to hide. A spawner configures it, shows it through its transition, and hides
    /// it; a hidden menu is never reused: once its hide completes it destroys itself.
    /// </summary>
    public class BaseMenu : MonoBehaviour, IEventResponder
    {
        [SerializeField]
        protected TransitionableObject transition;
        public TransitionableObject Transition
        {
            get { return transition; }
        }

        protected BaseMenuSpawner parentSpawner;
        protected bool configured = false;

        /// <summary>
        /// Falls back to a TransitionableObject on the same GameObject when none was assigned.
        /// </summary>
        protected virtual void Awake()
        {
            if (transition == null)
            {
                transition = GetComponent<TransitionableObject>();
            }
            EventsManager.Instance.RegisterResponder(this, true);
        }

        public virtual void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
        }

        /// <summary>
        /// Configures the menu before it is shown.
        /// </summary>
        public virtual void Configure()
        {
            configured = true;
        }

        /// <summary>
        /// Lets the menu release what it holds before it is destroyed or rebuilt.
        /// </summary>
        public virtual void End()
        {
            configured = false;
        }

        /// <summary>
        /// The alpha the modal veil behind this menu should take, or null for the veil's own.
        /// </summary>
        public virtual float? GetOverrideVeilAlpha()
        {
            return null;
        }

        public virtual void Show(bool animated, Action onComplete, BaseMenuSpawner spawner)
        {
            parentSpawner = spawner;
            Action onCompleteLocal = () =>
            {
                // Subclasses are ready before the caller reacts.
                OnShowComplete();
                onComplete?.Invoke();
            };

            if (transition != null)
            {
                transition.Show(animated, onCompleteLocal);
            }
            else
            {
                gameObject.SetActive(true);
                onCompleteLocal();
            }
        }

        public virtual void Hide(bool animated, Action onComplete)
        {
            EventsManager.Instance.RegisterResponder(this, false);
            Action onCompleteLocal = () =>
            {
                // The caller's callback runs before OnHideComplete destroys this GameObject.
                onComplete?.Invoke();
                OnHideComplete();
            };

            if (transition != null)
            {
                transition.Hide(animated, onCompleteLocal);
            }
            else
            {
                onCompleteLocal();
            }
        }

        protected virtual void OnShowComplete()
        {
        }

        protected virtual void OnHideComplete()
        {
            Destroy(gameObject);
        }
    }
}
