/*
 * Shows the step-text menu when non-empty text arrives. It hides the menu on empty text, a cleared
 * step, a step back, a jump to another step, or the end of the chapter. While the menu is shown,
 * text changes are left to Menu_StepText, which subscribes to the same relay itself.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;
using TMPro;

namespace Ixdevia.Builder
{
    public class MenuSpawner_StepText : BaseMenuSpawnerBuilder
    {
        protected override void Awake()
        {
            base.Awake();
            Event_StepTextChanged.onEvent_StepTextChanged += onTextChanged;
            Event_StepBack.onEventFired += OnStepBack;
            Event_StepCompletedClear.onEventFired += OnStepCompletedClear;
            Event_StepTo.onEventFired += OnStepTo;
            Event_EndChapter.onEventFired += OnChapterEnd;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Event_StepTextChanged.onEvent_StepTextChanged -= onTextChanged;
            Event_StepBack.onEventFired -= OnStepBack;
            Event_StepCompletedClear.onEventFired -= OnStepCompletedClear;
            Event_StepTo.onEventFired -= OnStepTo;
            Event_EndChapter.onEventFired -= OnChapterEnd;
        }

        private void OnChapterEnd(Event_EndChapterArguments obj)
        {
            if (IsShown)
            {
                Hide(true);
            }
        }

        private void OnStepCompletedClear(Event_StepCompletedClearArguments obj)
        {
            if (IsShown)
            {
                Hide(true);
            }
        }

        private void onTextChanged(Event_StepTextChangedArguments args)
        {
            // Case by case: shown with empty text hides; hidden with non-empty text shows and
            // configures; shown with new text, or hidden with empty text, does nothing here. A
            // null newText is not equal to string.Empty, so when the menu is hidden it takes the
            // show branch.
            if (IsShown && args.newText == string.Empty)
            {
                Hide(true);
            }
            else if (!IsShown && args.newText != string.Empty)
            {
                Show(true);
                (clone as Menu_StepText).Configure(args);
            }
        }

        private void OnStepBack(Event_StepBackArguments obj)
        {
            if (IsShown)
            {
                Hide(true);
            }
        }

        private void OnStepTo(Event_StepToArguments obj)
        {
            if (IsShown)
            {
                Hide(true);
            }
        }
    }
}
