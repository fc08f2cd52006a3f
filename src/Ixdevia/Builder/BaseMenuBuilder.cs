/*
 * Base behaviour for one spawned menu instance. A spawner calls Configure, then Show with itself
 * as owner, and later Hide, whose default completion destroys the menu's GameObject. Show and Hide
 * run through an attached TransitionableObject when there is one, or complete at once otherwise.
 * Each wraps the caller's callback together with the OnShowComplete or OnHideComplete hook. When
 * the owning spawner is modal, Show casts Event_ModalSpawned and Hide casts Event_ModalDespawned.
 */
using System;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.Events;

namespace Ixdevia.Builder
{
    public class BaseMenuBuilder : MonoBehaviour
    {
        [EasyEditor.Inspector(group = "Required")]
        [SerializeField]
        protected TransitionableObject transition;
        public TransitionableObject Transition
        {
            get { return transition; }
            private set { transition = value; }
        }
        protected BaseMenuSpawnerBuilder parentSpawner;

        protected bool configured = false;
        protected virtual void Awake()
        {
            // Falls back to a TransitionableObject on the same GameObject when none was assigned
            // in the inspector. It can still be null, and Show and Hide both handle that case.
            if (transition == null)
            {
                transition = GetComponent<TransitionableObject>();
            }
        }

        public virtual void Show(bool animated, Action onComplete, BaseMenuSpawnerBuilder spawner)
        {
            parentSpawner = spawner;
            // The hook runs before the caller's callback, so a subclass finishes its own work
            // before the spawner is told the show is done.
            System.Action onCompleteLocal = () =>
            {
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
                onCompleteLocal.Invoke();
            }


            // The modal event is cast right after the show starts, not when the transition
            // completes.
            if (parentSpawner.isModal)
            {
                Event_ModalSpawned.CastEvent(new Event_ModalSpawnedArguments(parentSpawner));
            }
        }

        public virtual void Hide(bool animated, Action onComplete)
        {
            // The order is reversed from Show: the caller's callback runs first, then
            // OnHideComplete, which by default destroys this GameObject.
            System.Action onCompleteLocal = () =>
            {
                onComplete?.Invoke();
                OnHideComplete();
            };

            if (transition != null)
            {
                transition.Hide(animated, onCompleteLocal);
            }
            else
            {
                // Without a transition the menu is never deactivated; it completes immediately and
                // is destroyed through OnHideComplete.
                onCompleteLocal.Invoke();
            }

            if(parentSpawner != null && parentSpawner.isModal)
            {
                Event_ModalDespawned.CastEvent(new Event_ModalDespawnedArguments(parentSpawner));
            }
        }

        protected virtual void OnShowComplete()
        {

        }

        /// <summary>
        /// An override that skips this Destroy leaves the hidden menu in the scene.
        /// </summary>
        protected virtual void OnHideComplete()
        {
            Destroy(gameObject);
        }

        public virtual void Configure()
        {
            configured = true;
        }

        public virtual void End()
        {
            configured = false;
        }

        public virtual void OnDestroy()
        { 

        }
    }
}
