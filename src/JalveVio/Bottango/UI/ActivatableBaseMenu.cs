/*
 * Shows or hides a menu through an optional transition in response to menu-activation events. When
 * an event names this object's own runtime type, an inactive menu activates. Any other named type,
 * or no type at all, deactivates an active one. The menu starts inactive in Awake. Subclasses can
 * override SetActive, and every other event still reaches the base handler.
 */
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    public class ActivatableBaseMenu : BaseMenu
    {
        [SerializeField] protected TransitionableObject activeTransition;
        protected bool isActive;

        protected override void Awake()
        {
            base.Awake();
            // Snaps the transition to "inactive" with the extra false argument, unlike the calls
            // in SetActive, so the menu starts hidden.
            isActive = false;

            if (activeTransition != null)
            {
                activeTransition.TransitionTo("inactive", false);
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_MenuBecameActive eventBecameActive)
            {
                if (eventBecameActive.menuToSetActive != null)
                {
                    // Compares exact runtime types, so a subclass responds only to events naming
                    // that subclass, not its base.
                    if (eventBecameActive.menuToSetActive == GetType() && !isActive)
                    {
                        SetActive(true);
                    }
                    else if ((eventBecameActive.menuToSetActive) != GetType() && isActive)
                    {
                        SetActive(false);
                    }
                }
                else if (isActive)
                {
                    // A null target type means no menu should be active, so an active one closes.
                    SetActive(false);
                }
            }

            // Runs for every event, including activation events, so base handling still happens.
            base.HandleEvent(baseEvent);
        }

        public virtual void SetActive(bool active)
        {
            isActive = active;

            if (activeTransition != null)
            {
                if (active)
                {
                    activeTransition.TransitionTo("active");
                }
                else
                {
                    activeTransition.TransitionTo("inactive");
                }
            }
        }
    }
}
