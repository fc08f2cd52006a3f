/*
 * Plays a wipe menu on each step completion, step back or direct jump. Each handler shows the
 * spawner, then passes itself, the current step and the destination step to the clone's
 * Menu_Wipe.Configure. That method picks the wipe direction and later hides this spawner. Base
 * Awake and OnDestroy run before the three subscriptions are added or removed.
 */
using UnityEngine;

namespace Ixdevia.Builder
{
    public class MenuSpawner_Wipe : BaseMenuSpawnerBuilder
    {
        protected override void Awake()
        {
            base.Awake();
            Event_StepBack.onEventFired += OnStepBack;
            Event_StepCompleted.onEventFired += OnStepCompleted;
            Event_StepTo.onEventFired += OnStepTo;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Event_StepBack.onEventFired -= OnStepBack;
            Event_StepCompleted.onEventFired -= OnStepCompleted;
            Event_StepTo.onEventFired -= OnStepTo;
        }

        /// <summary>
        /// The destination is the chapter's step after the current one, and Show comes before
        /// Configure here as in the other handlers.
        /// </summary>
        private void OnStepCompleted(Event_StepCompletedArguments args)
        {
            Show();
           (clone as Menu_Wipe).Configure(this, args.currentStep, args.currentStep.parentChapter.GetStepAfterStep(args.currentStep));
        }

        /// <summary>
        /// Back uses the step before the current one, whose lower index makes Menu_Wipe play the
        /// back transition.
        /// </summary>
        private void OnStepBack(Event_StepBackArguments args)
        {
            Show();
            (clone as Menu_Wipe).Configure(this, args.currentStep, args.currentStep.parentChapter.GetStepBeforeStep(args.currentStep));
        }

        /// <summary>
        /// A jump takes its destination directly from the event arguments.
        /// </summary>
        private void OnStepTo(Event_StepToArguments args)
        {
            Show();
            (clone as Menu_Wipe).Configure(this, args.currentStep, args.nextStep);
        }
    }
}
