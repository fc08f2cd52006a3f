/*
 * Drives the next-step button. It shows a step counter, sets Animator bools for the ready, paused
 * and non-scrub states, and turns a click into either completing the step or toggling pause. Ready
 * state arrives both from the ready-to-complete relay and from Update polling the current step
 * each frame. Relay handlers are added in Configure and removed in OnDestroy, so calling Configure
 * twice would register each handler twice.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;

namespace Ixdevia.Builder
{
    public class Menu_NextStepButton : BaseMenuBuilder
    {
        [SerializeField]
        private Animator buttonFillStateAnimator;

        /// <summary>
        /// These strings must match parameter names in the Animator controller assigned to
        /// buttonFillStateAnimator; a name with no matching parameter is not applied.
        /// </summary>
        private const string PARAM_READY = "ready";
        private const string PARAM_PAUSED = "paused";
        private const string PARAM_NON_SCRUB = "non_scrub";
        private const string PARAM_CHAPTER_START = "chapterStarted";

        [SerializeField]
        private TextMeshProUGUI stepCountText;

        /// <summary>
        /// Tracks whether the ready look is applied, so the fade toward readyTextColor or
        /// waitTextColor starts once per change rather than every frame.
        /// </summary>
        private bool inReadyState = false;

        [SerializeField]
        private Color readyTextColor = Color.black;
        [SerializeField]
        private Color waitTextColor = Color.black;

        public override void Configure()
        {
            stepCountText.color = waitTextColor;
            Event_StepReadyToComplete.onEvent_StepReadyToComplete += OnStepReady;
            Event_StepStarted.onEvent_StepStarted += OnStepStarted;

            Event_BeatPause.onEventFired += OnBeatPause;
            Event_BeatResume.onEventFired += OnBeatResume;

            UpdateStepTextNumbers(ProjectLoader.Instance.SelectedProject.GetCurrentChapter(false).GetCurrentStep(false));
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Event_StepReadyToComplete.onEvent_StepReadyToComplete -= OnStepReady;
            Event_StepStarted.onEvent_StepStarted -= OnStepStarted;
            Event_BeatPause.onEventFired -= OnBeatPause;
            Event_BeatResume.onEventFired -= OnBeatResume;
        }

        private void OnStepReady(Event_StepReadyToCompleteArguments arguments)
        {
            // Ignored when already ready, so a repeated ready signal does not restart the color
            // tween.
            if (!inReadyState)
            {
                buttonFillStateAnimator.SetBool(PARAM_READY, true);
                stepCountText.DOColor(readyTextColor, 1).SetEase(Ease.Linear);
                inReadyState = true;
            }
        }

        private void OnStepStarted(Event_StepStartedArguments arguments)
        {
            // Scrubbable animation and video steps set non_scrub to false; every other step type
            // sets it to true.
            if (arguments.step is InstructionStep_ScrubbableAnimation || arguments.step is InstructionStep_ScrubbableVideo)
            {
                buttonFillStateAnimator.SetBool(PARAM_NON_SCRUB, false);
            }
            else
            {
                buttonFillStateAnimator.SetBool(PARAM_NON_SCRUB, true);
            }

            // A new step always starts in the waiting look: not ready, not paused, with the
            // chapterStarted trigger fired and inReadyState cleared.
            buttonFillStateAnimator.SetBool(PARAM_READY, false);
            buttonFillStateAnimator.SetBool(PARAM_PAUSED, false);
            buttonFillStateAnimator.SetTrigger(PARAM_CHAPTER_START);
            stepCountText.DOColor(waitTextColor, 1).SetEase(Ease.Linear);
            UpdateStepTextNumbers(arguments.step);
            inReadyState = false;
        }

        private void Update()
        {
            // Polling catches changes in Ready that no relay reports, including a step that stops
            // being ready; each branch flips inReadyState, so it acts only on a change.
            BaseInstructionStep currentStep = ProjectLoader.Instance.SelectedProject.GetCurrentChapter(false).GetCurrentStep(false);
            if (currentStep.Ready && !inReadyState)
            {
                buttonFillStateAnimator.SetBool(PARAM_READY, true);
                stepCountText.DOColor(readyTextColor, 1).SetEase(Ease.Linear);
                inReadyState = true;
            }
            else if (!currentStep.Ready && inReadyState)
            {
                buttonFillStateAnimator.SetBool(PARAM_READY, false);
                stepCountText.DOColor(waitTextColor, 1).SetEase(Ease.Linear);
                inReadyState = false;
            }
        }

        private void UpdateStepTextNumbers(BaseInstructionStep step)
        {
            // Shows a one-based position: for example, index 2 in a chapter of 7 steps reads "3 /
            // 7".
            stepCountText.text = (step.parentChapter.GetCurrentStepIndex() + 1) + " / " + step.parentChapter.GetNumberSteps();
        }

        public void HandleClick()
        {
            BaseInstructionStep currentStep = ProjectLoader.Instance.SelectedProject.GetCurrentChapter(false).GetCurrentStep(false);
            // When the step can progress, the click completes it; otherwise the click toggles
            // between pausing and resuming the beat.
            if (currentStep.CanProgress)
            {
                // inReadyState is not cleared here; the next step-started event or Update's
                // polling resets it.
                Event_StepCompleted.CastEvent(new Event_StepCompletedArguments(ProjectLoader.Instance.SelectedProject.GetCurrentChapter(false).GetCurrentStep(false)));
                buttonFillStateAnimator.SetBool(PARAM_READY, false);
                stepCountText.DOColor(waitTextColor, 1).SetEase(Ease.Linear);
                return;
            }
            if (currentStep.SubBeatPaused || currentStep.paused)
            {
                Event_BeatResume.CastEvent(new Event_BeatResumeArguments());
            }
            else
            {
                Event_BeatPause.CastEvent(new Event_BeatPauseArguments());
            }
        }

        private void OnBeatPause(Event_BeatPauseArguments obj)
        {
            BaseInstructionStep currentStep = ProjectLoader.Instance.SelectedProject.GetCurrentChapter(false).GetCurrentStep(false);
            // Scrubbable steps show the paused state, procedural subbeat steps may drop back to
            // waiting, and other step types change nothing here.
            if (currentStep is InstructionStep_ScrubbableAnimation || currentStep is InstructionStep_ScrubbableVideo)
            {
                buttonFillStateAnimator.SetBool(PARAM_PAUSED, true);
            }
            else if (currentStep is InstructionStep_ProceduralSubbeats) 
            {
                InstructionStep_ProceduralSubbeats procStep = currentStep as InstructionStep_ProceduralSubbeats;
                // Keeps the ready look only on the last subbeat. For example, with 3 containers a
                // desiredSubbeat of 1 gives 2 < 3 and reverts to waiting, while 2 gives 3 < 3 and
                // stays ready.
                if ((procStep.desiredSubbeat + 1) < (procStep.subBeatContainers.Count) && inReadyState)
                {
                    buttonFillStateAnimator.SetBool(PARAM_READY, false);
                    stepCountText.DOColor(waitTextColor, 1).SetEase(Ease.Linear);
                    inReadyState = false;
                }
            }
        }

        private void OnBeatResume(Event_BeatResumeArguments obj)
        {
            buttonFillStateAnimator.SetBool(PARAM_PAUSED, false);
        }
    }
}
