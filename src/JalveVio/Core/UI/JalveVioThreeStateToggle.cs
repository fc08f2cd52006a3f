using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Switch for a set of items: on, off, or partial when only some are on. A click turns a
    /// partial or off switch on and an on switch off, then calls onValueChanged; SetState only
    /// changes what it shows.
    /// </summary>
    public class JalveVioThreeStateToggle : MonoBehaviour, IPointerClickHandler
    {
        public enum ThreeStateToggleState
        {
            off,
            on,
            partial,
        }

        [SerializeField] private TransitionableObject onTransition;
        [SerializeField] private TransitionableObject partialTransition;

        public UnityEvent<ThreeStateToggleState> onValueChanged = new UnityEvent<ThreeStateToggleState>();

        public ThreeStateToggleState State { get; private set; }

        public void SetState(ThreeStateToggleState state, bool animated = true)
        {
            State = state;
            Display(onTransition, state == ThreeStateToggleState.on, animated);
            Display(partialTransition, state == ThreeStateToggleState.partial, animated);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            HandleClick();
        }

        public void HandleClick()
        {
            SetState(State == ThreeStateToggleState.on ? ThreeStateToggleState.off : ThreeStateToggleState.on);
            onValueChanged.Invoke(State);
        }

        private static void Display(TransitionableObject transition, bool shown, bool animated)
        {
            if (transition == null)
            {
                return;
            }
            if (shown)
            {
                transition.Show(animated);
            }
            else
            {
                transition.Hide(animated);
            }
        }
    }
}
