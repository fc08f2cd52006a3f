using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// On/off switch. A click flips it and calls onValueChanged; SetState only changes what it
    /// shows and never calls the listeners. In a group it acts as one choice of the group.
    /// </summary>
    public class JalveVioToggle : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Shown while on, hidden while off.
        /// </summary>
        [SerializeField] private TransitionableObject onTransition;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float disabledAlpha = 0.4f;
        [SerializeField] private JalveVioToggleGroup group;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn { get; private set; }
        public bool IsDisabled { get; private set; }

        public JalveVioToggleGroup Group
        {
            get { return group; }
            set { group = value; }
        }

        /// <summary>
        /// With updateGroup, a grouped toggle turned on also turns the rest of its group off.
        /// </summary>
        public void SetState(bool on, bool animated = true, bool updateGroup = true)
        {
            isOn = on;
            if (onTransition != null)
            {
                if (on)
                {
                    onTransition.Show(animated);
                }
                else
                {
                    onTransition.Hide(animated);
                }
            }

            if (updateGroup && group != null)
            {
                group.HandleToggleStateSet(this, animated);
            }
        }

        public void SetDisabled(bool disabled)
        {
            IsDisabled = disabled;
            if (canvasGroup != null)
            {
                canvasGroup.alpha = disabled ? disabledAlpha : 1f;
                canvasGroup.interactable = !disabled;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            HandleClick();
        }

        /// <summary>
        /// A grouped toggle leaves the choice to its group.
        /// </summary>
        public void HandleClick()
        {
            if (IsDisabled)
            {
                return;
            }

            if (group != null)
            {
                group.HandleToggleClicked(this);
                return;
            }

            SetState(!isOn);
            onValueChanged.Invoke(isOn);
        }
    }
}
