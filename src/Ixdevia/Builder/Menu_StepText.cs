/*
 * Shows step text and swaps it through a two-half transition animation. A new text starts the
 * "trans" transition, the animation event at its midpoint draws the pending text, and the end of
 * the animation clears both phase flags. frontHalf and backHalf record which half is playing and
 * decide whether a change arriving mid-transition is queued or drawn at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;
using TMPro;

namespace Ixdevia.Builder
{
    public class Menu_StepText : BaseMenuBuilder, IAnimationEventResponder_Event, IAnimationEventResponder_Ended
    {
        [SerializeField]
        private TextMeshProUGUI stepText;
        [SerializeField]
        private GameObject uiCharParent;

        [SerializeField]
        private Color defaultBGColor;
        [SerializeField]
        private Color defaultTextColor;
        [SerializeField]
        private List<Image> colorizeImages;
        [SerializeField]
        private TextMeshProUGUI colorizeText;

        /// <summary>
        /// Pending arguments to draw at the midpoint; a later change during the front half
        /// overwrites them, so only the newest text is drawn.
        /// </summary>
        Event_StepTextChangedArguments transitionArgs;

        private string transitionText = string.Empty;

        bool frontHalf = false;
        bool backHalf = false;

        public void Configure(Event_StepTextChangedArguments args)
        {
            uiCharParent.SetActive(false);
            Draw(args);
            // Subscribes only after the first draw, so later changes from the relay go through the
            // transition logic in OnStepTextChanged.
            Event_StepTextChanged.onEvent_StepTextChanged += OnStepTextChanged;
        }

        public override void OnDestroy()
        {
            Event_StepTextChanged.onEvent_StepTextChanged -= OnStepTextChanged;
        }

        private void OnStepTextChanged(Event_StepTextChangedArguments args)
        {
            // Empty text matches no branch; hiding on empty text is left to MenuSpawner_StepText.
            if (frontHalf && args.newText != string.Empty)
            {
                transitionArgs = args;
            }
            else if (backHalf && args.newText != string.Empty)
            {
                Draw(args);
            }
            else if (args.newText != string.Empty && stepText.text != args.newText)
            {
                Transition.TransitionTo("trans");
                transitionArgs = args;
                frontHalf = true;
                backHalf = false;
            }
        }

        public void OnAnimationEvent(AnimationClip clip, string animationEvent)
        {
            if (animationEvent == "trans")
            {
                Draw(transitionArgs);
                frontHalf = false;
                backHalf = true;
            }
        }

        public void OnAnimationEnded(AnimationClip clip)
        {
            backHalf = false;
            frontHalf = false;
        }

        private void Draw(Event_StepTextChangedArguments drawArgs)
        {
            if (drawArgs == null)
            {
                Debug.LogWarning("Transitioning step text without args...");
                return;
            }

            stepText.text = drawArgs.newText;
            // A non-empty charAnimID shows the character area and applies the argument colors;
            // otherwise the character area is hidden and the serialized default colors are
            // restored.
            if (drawArgs.charAnimID != string.Empty)
            {
                uiCharParent.SetActive(true);
                colorizeText.color = drawArgs.textColor;
                foreach(Image image in colorizeImages)
                {
                    image.color = drawArgs.bgColor;
                }    
            }
            else
            {
                uiCharParent.SetActive(false);
                colorizeText.color = defaultTextColor;
                foreach (Image image in colorizeImages)
                {
                    image.color = defaultBGColor;
                }
            }
        }
    }
}
