/*
 * Runs an instruction step as a chain of procedural animations over the step's children. A
 * starting animation plays first, then one animation per sub-beat group, with a beat pause between
 * them. When the starting type finishes, desiredSubbeat moves to the first sub-beat, and each
 * BeatResume event moves on to the next. When the last sub-beat's animation finishes, the step
 * reports that it is ready to complete.
 */
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Ixdevia.Builder.InstructionChapter;

namespace Ixdevia.Builder
{
    [ExecuteInEditMode]
    public class InstructionStep_ProceduralSubbeats : BaseInstructionStep
    {
        public ProceduralBuilderAnim inProgressAnim;

        [SerializeField]
        private ProceduralAnimConfigScriptableObject.AnimType startingAnimType;
        [SerializeField]
        private ProceduralAnimConfigScriptableObject.AnimType subBeatAnimType;


        public override bool Ready => CanProgress;

        public override void StartStep(InstructionChapter parentChapter)
        {
            base.StartStep(parentChapter);

            // Must be matched by the unsubscribe in Dispose, or a finished step would keep
            // reacting to resume events.
            Event_BeatResume.onEventFired += Resume;

            //play all starting sub animations

            inProgressAnim = new ProceduralBuilderAnim(gameObject, startingAnimType, OnStartingComplete);
            inProgressAnim.Play();
        }

        public override void Dispose()
        {
            base.Dispose();

            Event_BeatResume.onEventFired -= Resume;
        }

        private void OnStartingComplete()
        {
            // Starts at -1 so the increment in NextSubBeat lands on sub-beat 0.
            desiredSubbeat = -1f;
            NextSubBeat();
            Event_StepContentStarted.CastEvent(new Event_StepContentStartedArguments(this));
        }

        private void Resume(Event_BeatResumeArguments args)
        {
            NextSubBeat();
        }

        private void NextSubBeat()
        {
            desiredSubbeat++;
            // Past the last sub-beat nothing plays, and desiredSubbeat stays at the count, which
            // makes SubBeatPaused false.
            if (desiredSubbeat >= subBeatContainers.Count)
            {
                return;
            }

            // The sub-beat index becomes the group filter, so only children in that group animate.
            inProgressAnim = new ProceduralBuilderAnim(gameObject, subBeatAnimType, OnSubBeatAnimComplete, Mathf.FloorToInt(desiredSubbeat));
            inProgressAnim.Play();
            Event_BeatPause.CastEvent(new Event_BeatPauseArguments());
        }

        public void GoToSubBeat(int index)
        {
            // Picking the current sub-beat again, or any sub-beat after the step has run past its
            // last one, does nothing.
            if (desiredSubbeat == index)
                return;

            if (desiredSubbeat >= subBeatContainers.Count)
                return;

            desiredSubbeat = index;
            inProgressAnim = new ProceduralBuilderAnim(gameObject, subBeatAnimType, OnSubBeatAnimComplete, Mathf.FloorToInt(desiredSubbeat));
            inProgressAnim.Play();
            Event_BeatPause.CastEvent(new Event_BeatPauseArguments());
        }

        private void OnSubBeatAnimComplete()
        {
            // The last sub-beat finishing makes the step ready; any earlier one holds the beat
            // paused until the next resume.
            if (desiredSubbeat + 1 >= subBeatContainers.Count)
            {
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(this));
                return;
            }
            else
            {
                Event_BeatPause.CastEvent(new Event_BeatPauseArguments());
            }
        }

        public override bool SubBeatPaused => desiredSubbeat < subBeatContainers.Count;

        /// <summary>
        /// Example: with 3 sub-beats, the step can progress once desiredSubbeat reaches 2.
        /// </summary>
        public override bool CanProgress => desiredSubbeat + 1 >= subBeatContainers.Count;
    }
}
