/*
 * A step that plays a starting procedural animation and then a looping one; switching to the loop
 * sets desiredSubbeat to 0 so the base Update shows the first sub-beat.
 */
using UnityEngine;

namespace Ixdevia.Builder
{
    [ExecuteInEditMode]
    public class InstructionStep_LoopingProceduralAnimation : BaseInstructionStep
    {
        public ProceduralBuilderAnim inProgressAnim;
        [SerializeField] ProceduralAnimConfigScriptableObject.AnimType startingAnimType;
        [SerializeField] ProceduralAnimConfigScriptableObject.AnimType loopingAnimType;

        bool completed = false;
        public override bool Ready { get { return completed; } }

        public override void StartStep(InstructionChapter parentChapter)
        {
            base.StartStep(parentChapter);
            inProgressAnim = new ProceduralBuilderAnim(
                this.gameObject,
                 startingAnimType,
                OnStartingComplete);
            inProgressAnim.Play();
        }

        void OnStartingComplete()
        {
            inProgressAnim = new ProceduralBuilderAnim(
                this.gameObject,
                loopingAnimType,
                OnLoopComplete);
            inProgressAnim.Play();
            desiredSubbeat = 0;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Cancels whichever animation, starting or looping, is current when the step is torn
            // down.
            if (inProgressAnim != null)
            {
                inProgressAnim.Cancel();
            }
        }

        /// <summary>
        /// Only the first loop completion casts ready-to-complete and sets Ready.
        /// </summary>
        private void OnLoopComplete()
        {
            if (!completed)
            {
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(this));
                completed = true;
            }
        }
    }
}
