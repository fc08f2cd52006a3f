/*
 * Wipe menu that plays a forward or back transition between two instruction steps and reacts to
 * its animation callbacks. Configure stores the spawner and both steps. The animation event then
 * either casts a step-clear event, which the video menu spawner listens for, or ends the chapter.
 * The animation end hides the spawner.
 */
using DG.Tweening;
using JalveVio.Core.CoreAnimation;
using UnityEngine;


namespace Ixdevia.Builder
{
    public class Menu_Wipe : BaseMenuBuilder, IAnimationEventResponder_Event, IAnimationEventResponder_Ended
    {
        /// <summary>
        /// Kept so OnAnimationEnded can hide the spawner that showed this menu.
        /// </summary>
        MenuSpawner_Wipe wipeSpanwer;

        BaseInstructionStep currentStep;
        BaseInstructionStep nextStep;

        public void Configure(MenuSpawner_Wipe wipeSpanwer, BaseInstructionStep currentStep, BaseInstructionStep nextStep)
        {
            this.wipeSpanwer = wipeSpanwer;
            this.currentStep = currentStep;
            this.nextStep = nextStep;
            bool forward = true;
            if (nextStep != null)
            {
                // Each step's index is taken within its own parent chapter. Current index 2 with
                // next index 3 plays forward, and next index 1 plays back. A null next step keeps
                // the forward default, and currentStep is dereferenced only when nextStep is set.
                forward = nextStep.parentChapter.GetStepIndex(nextStep) > currentStep.parentChapter.GetStepIndex(currentStep);
            }
            transition.TransitionTo(forward ? "forward" : "back");
        }

        public void OnAnimationEnded(AnimationClip clip)
        {
            wipeSpanwer.Hide();
        }

        public void OnAnimationEvent(AnimationClip clip, string animationEvent)
        {
            // Without a next step, the chapter is ended through the project instead of casting a
            // step-clear event.
            if (nextStep != null)
            {
                Event_StepCompletedClear.CastEvent(new Event_StepCompletedClearArguments(currentStep, nextStep));
            }
            else
            {
                currentStep.parentChapter.parentProject.EndCurrentChapter(true);
            }
        }
    }
}
