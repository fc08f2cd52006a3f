/*
 * Shows the latest hint's header, body text, optional image and up to two action buttons, and
 * colours its background by project type. HandleEvent stores each show event: the first is drawn
 * at once, and later ones play a transition whose "transition" animation event calls UpdateView,
 * so the content changes part-way through the animation. Button handlers run the stored actions
 * and send UIEvent_EndHint, which the panel spawner handles to close the panel.
 */
using System;
using DG.Tweening;
using TMPro;
using JalveVio.Core;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class Hint : ActivatableBaseMenu, IAnimationEventResponder_Event
    {
        [SerializeField] private Image headerImage;
        [SerializeField] private TextMeshProUGUI headerText;
        [SerializeField] private TextMeshProUGUI bodyText;
        [SerializeField] private GameObject button1;
        [SerializeField] private TextMeshProUGUI button1Text;
        private Action onButton1;
        [SerializeField] private GameObject button2;
        [SerializeField] private TextMeshProUGUI button2Text;
        private Action onButton2;
        [SerializeField] private Color studioColor;
        [SerializeField] private Color boltColor;
        [SerializeField] private Image bgImage;

        [SerializeField] private float rightTextAnchorOneButton;
        [SerializeField] private float rightTextAnchorTowButton;


        /// <summary>
        /// The most recent show event; OnButton1 and UpdateView read their hint data from it.
        /// </summary>
        private UIEvent_ShowHint lastShowEvent;

        /// <summary>
        /// This flag is set after the first hint has been drawn directly; from then on new hints go
        /// through the transition animation.
        /// </summary>
        private bool initialShown;

        public override void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_ShowHint siEvent)
            {
                lastShowEvent = siEvent;
                
                if (!initialShown)
                {
                    UpdateView();
                    initialShown = true;
                }
                else
                {
                    transition.TransitionTo("transition");
                }
               
            }
            base.HandleEvent(baseEvent);
        }

        /// <summary>
        /// Button 1 closes the hint after its action runs, unless the hint data clears
        /// hideOnCancel.
        /// </summary>
        public void OnButton1()
        {
            HintData data = lastShowEvent.hintData;

            onButton1?.Invoke();
            if (data.hideOnCancel)
            {
                EventsManager.Instance.SendEvent(new UIEvent_EndHint());
            }
        }

        /// <summary>
        /// Button 2 always sends UIEvent_EndHint after its action runs, unlike button 1.
        /// </summary>
        public void OnButton2()
        {
            onButton2?.Invoke();
            EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        }

        private void UpdateView()
        {
            headerText.text = lastShowEvent.hintData.headerTitle;
            bodyText.text = lastShowEvent.hintData.bodyText;

            // When the new hint has no image, the previous sprite stays in place.
            if (lastShowEvent.hintData.headerImage != null)
            {
                headerImage.sprite = lastShowEvent.hintData.headerImage;
            }

            // Each button is shown only when its action is set. A hidden button's stored action is
            // not replaced.
            if (lastShowEvent.hintData.onButton1 != null)
            {
                onButton1 = lastShowEvent.hintData.onButton1;
                button1Text.text = lastShowEvent.hintData.button1Text;
                button1.SetActive(true);

            }
            else
            {
                button1.SetActive(false);
            }

            // With two buttons, the body's right edge is pulled in by rightTextAnchorTowButton to
            // leave room for them; with one, rightTextAnchorOneButton is used instead. Each is
            // applied as a negative offsetMax.x, and the y offset is kept.
            if (lastShowEvent.hintData.onButton2 != null)
            {
                onButton2 = lastShowEvent.hintData.onButton2;
                button2Text.text = lastShowEvent.hintData.button2Text;
                button2.SetActive(true);

                (bodyText.transform as RectTransform).offsetMax = new Vector2(rightTextAnchorTowButton * -1f, (bodyText.transform as RectTransform).offsetMax.y);

            }
            else
            {
                button2.SetActive(false);
                (bodyText.transform as RectTransform).offsetMax = new Vector2(rightTextAnchorOneButton * -1f, (bodyText.transform as RectTransform).offsetMax.y);
            }

            bgImage.color = ProjectDefaults.Instance.BoltProject ? boltColor : studioColor;
        }

        /// <summary>
        /// When the transition reaches its "transition" event, the stored hint is drawn.
        /// </summary>
        public void OnAnimationEvent(AnimationClip clip, string animationEvent)
        {
            if (animationEvent == "transition")
            {
                UpdateView();
            }
        }
    }
}
