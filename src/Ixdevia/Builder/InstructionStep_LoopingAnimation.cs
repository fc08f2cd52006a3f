/*
 * A step driven by an Animator: StartStep fires the start trigger after the base setup, and the
 * step becomes Ready when the animation sends its ready event.
 */
using DG.Tweening;
using JalveVio.Core.CoreAnimation;
using UnityEngine;

namespace Ixdevia.Builder
{
    public class InstructionStep_LoopingAnimation : BaseInstructionStep, IAnimationEventResponder_Event
    {

        const string START_TRIGGER = "start";
        const string END_TRIGGER = "end";

        const string READY_TO_COMPLETE_EVENT = "ready";

        [SerializeField]
        Animator animator;

        bool ready = false;

        public override bool Ready { get { return ready; } }

        public override void StartStep(InstructionChapter parentChapter)
        {
            base.StartStep(parentChapter);
            animator.SetTrigger(START_TRIGGER);
        }

        /// <summary>
        /// Each ready event casts the ready-to-complete event again; other event names are ignored.
        /// </summary>
        public void OnAnimationEvent(AnimationClip clip, string animationEvent)
        {
            if (animationEvent == READY_TO_COMPLETE_EVENT)
            {
                ready = true;
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(this));
            }
        }
    }

    
}
