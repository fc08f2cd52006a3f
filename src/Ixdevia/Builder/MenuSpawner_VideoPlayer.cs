/*
 * Shows and hides a video menu as instruction steps change, keeping it up while scrubbable video
 * steps follow one another. Awake subscribes five step and chapter handlers, and OnDestroy removes
 * the same five. A content start for a video step shows the menu and hands that step to the clone.
 * Completion, back and jump events hide the menu unless the step being moved to is a video step,
 * and chapter end hides it whenever it is shown.
 */
using UnityEngine;

namespace Ixdevia.Builder
{
    public class MenuSpawner_VideoPlayer : BaseMenuSpawnerBuilder
    {

        /// <summary>
        /// Each subscription here has a matching removal in OnDestroy; a handler added here without
        /// removal there would stay attached to the static event.
        /// </summary>
        protected override void Awake()
        {
            Event_StepContentStarted.onEventFired += onEvent_StepContentStarted;
            Event_StepCompletedClear.onEventFired += onEvent_StepCompletedClear;
            Event_StepBack.onEventFired += onEventStepBack;
            Event_StepTo.onEventFired += OnStepTo;
            Event_EndChapter.onEventFired += OnChapterEnd;
        }

        protected override void OnDestroy()
        {
            Event_StepContentStarted.onEventFired -= onEvent_StepContentStarted;
            Event_StepCompletedClear.onEventFired -= onEvent_StepCompletedClear;
            Event_StepBack.onEventFired -= onEventStepBack;
            Event_StepTo.onEventFired -= OnStepTo;
            Event_EndChapter.onEventFired -= OnChapterEnd;
        }

        private void OnChapterEnd(Event_EndChapterArguments obj)
        {
            if (IsShown)
            {
                Hide();
            }
        }

        private void onEvent_StepCompletedClear(Event_StepCompletedClearArguments args)
        {
            // Example: finishing a video step whose next step is also a video step leaves the menu
            // shown, ready to be reconfigured. A null next step fails the type check, so the menu
            // hides.
            if (args.nextStep != null && args.nextStep is InstructionStep_ScrubbableVideo)
                return;

            if (IsShown)
            {
                Hide();
            }
        }

        /// <summary>
        /// Show runs only when the menu is hidden, so back-to-back video steps reconfigure the
        /// visible menu. The as-cast needs clone to be a Menu_VideoPlayer; otherwise it yields null
        /// and the Configure call throws.
        /// </summary>
        private void onEvent_StepContentStarted(Event_StepContentStartedArguments args)
        {
            if (args.step is InstructionStep_ScrubbableVideo)
            {
                if (!IsShown)
                {
                    Show();
                }
                (clone as Menu_VideoPlayer).Configure(args.step as InstructionStep_ScrubbableVideo);
            }
        }

        private void onEventStepBack(Event_StepBackArguments obj)
        {
            // Stepping back onto a video step keeps the menu visible; this check reads
            // previousStep rather than nextStep.
            if (obj.previousStep != null && obj.previousStep is InstructionStep_ScrubbableVideo)
                return;

            if (IsShown)
            {
                Hide();
            }
        }

        private void OnStepTo(Event_StepToArguments obj)
        {
            // A direct jump follows the same rule: the menu stays only when the jump target is a
            // video step.
            if (obj.nextStep != null && obj.nextStep is InstructionStep_ScrubbableVideo)
                return;

            if (IsShown)
            {
                Hide();
            }
        }
    }
}
