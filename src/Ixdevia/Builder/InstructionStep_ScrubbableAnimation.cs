/*
 * Drives an instruction step from an Animator clip that pauses at marked sub-beats and can be
 * scrubbed by the user. StartStep fires the start trigger and subscribes to pause, resume and
 * scrubber events, and Dispose removes them. Each Update turns the floor of desiredSubbeat into a
 * sub-beat index. Entering a sub-beat marked to pause puts off its activation and raises a pause,
 * which freezes the Animator. A later resume then activates that sub-beat and restarts playback.
 * During a scrub, pause sub-beats are activated at once instead of stopping playback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using JalveVio.Core.CoreAnimation;

namespace Ixdevia.Builder
{
    public class InstructionStep_ScrubbableAnimation : BaseInstructionStep, IAnimationEventResponder_Ended, IAnimationEventResponder_Started
    {

        [SerializeField]
        public Animator animator;

        [SerializeField]
        private AnimationClip contentClip;

        [SerializeField]
        public int frameCount;

        [SerializeField]
        public List<int> subBeats;

        [SerializeField]
        private AnimationEventSenderMecanim eventSenderMecanim;

        /// <summary>
        /// Sub-beat index whose activation waits for the next resume.
        /// </summary>
        private int? subBeatToActivateOnResume;
        /// <summary>
        /// Sub-beat index that Update ignores after a pause; a non-null value also makes
        /// SubBeatPaused true.
        /// </summary>
        private int? subBeatToSupressOnResume;

        private bool scrubInProgress;

        /// <summary>
        /// Normalized time of the current layer 0 state, copied every Update.
        /// </summary>
        public float serNormalizedTime;

        private const string START_TRIGGER = "start";

        public override bool Ready => CanProgress;

        public override bool CanProgress
        {
            get
            {
                // Normalized time counts completed loops, so 1 or more means the current layer 0
                // state has played through at least once.
                return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
            }
        }

        public override bool SubBeatPaused => subBeatToSupressOnResume != null;

        private List<InstructionStepSubBeat> _pauseSubBeats;
        private List<InstructionStepSubBeat> PauseSubBeats
        {
            get
            {
                // Built once, on first use, from the containers present at that moment; later
                // changes to subBeatContainers are not picked up.
                if (_pauseSubBeats == null)
                {
                    _pauseSubBeats = new List<InstructionStepSubBeat>();
                    for (int i = 0; i < subBeatContainers.Count; i++)
                    {
                        if (i > 0 && subBeatContainers[i].pause) //don't pause at 0
                        {
                            _pauseSubBeats.Add(subBeatContainers[i]);
                        }
                    }
                }
                return _pauseSubBeats;
            }
        }

        public override void StartStep(InstructionChapter parentChapter)
        {
            base.StartStep(parentChapter);
            
            animator.SetTrigger(START_TRIGGER);

            Event_BeatPause.onEventFired += Pause;
            Event_BeatResume.onEventFired += Resume;
            Event_ScrubberMouseStateChanged.onEventFired += OnScrubberMouseStateChange;

            if (eventSenderMecanim == null)
            {
                eventSenderMecanim = gameObject.GetComponent<AnimationEventSenderMecanim>();
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            Event_BeatPause.onEventFired -= Pause;
            Event_BeatResume.onEventFired -= Resume;
            Event_ScrubberMouseStateChanged.onEventFired -= OnScrubberMouseStateChange;

        }

        public void OnAnimationEnded(AnimationClip clip)
        {
            // Only the step's content clip, matched by name, ends the step; other clips reaching
            // their end are ignored.
            if (clip.name == contentClip.name)
            {
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(this));
            }
            
        }
        public void OnAnimationStarted(AnimationClip clip)
        {
            if (clip.name == contentClip.name)
            {
                Event_StepContentStarted.CastEvent(new Event_StepContentStartedArguments(this));
            }
        }

        protected override void Update()
        {
            if (scrubInProgress)
            {
                eventSenderMecanim.ResetClipInProgress();
            }
            serNormalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;

            int intValue = Mathf.FloorToInt(desiredSubbeat);

            // Example: a desiredSubbeat of 2.7 floors to 2. That sub-beat is handled only if it
            // differs from currentSubBeat and lies from 0 to count minus 1.
            if (intValue != currentSubBeat && intValue >= 0 && intValue < subBeatContainers.Count)
            {
                if (subBeatToSupressOnResume != null)
                {
                    // While the index equals the suppressed one, Update stops here; any other
                    // index clears the suppression.
                    if (intValue == subBeatToSupressOnResume)
                    {
                        return;
                    }
                    else
                    {
                        subBeatToSupressOnResume = null;
                    }
                }
                InstructionStepSubBeat subBeat = subBeatContainers[intValue];

                if (!scrubInProgress && PauseSubBeats.Contains(subBeat)) //prevent pauses from stopping scrubs
                {
                    // Activation waits for Resume, and the sub-beat reached before the pause is
                    // recorded for suppression.
                    subBeatToActivateOnResume = intValue;
                    subBeatToSupressOnResume = currentSubBeat;

                    Event_BeatPause.CastEvent(new Event_BeatPauseArguments());
                    return;
                }
                else
                {
                    ActivateSubBeat(intValue);
                }
            }

        }

        private void Pause(Event_BeatPauseArguments args)
        {
            // The paused guards here and in Resume make repeated pause or resume events harmless.
            if (paused)
                return;

            // Speed 0 freezes the Animator, and Update(0) re-evaluates it at the current time
            // straight away without moving it forward.
            animator.speed = 0;
            paused = true;
            animator.Update(0);
        }

        private void Resume(Event_BeatResumeArguments args)
        {
            if (!paused)
                return;

            if (subBeatToActivateOnResume != null)
            {
                ActivateSubBeat(subBeatToActivateOnResume.Value);
                subBeatToActivateOnResume = null;
            }

            // If the clip had already finished, layer 0 replays from normalized time 0 before
            // speed is restored.
            if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
            {
                animator.Play(0, 0, 0);
            }
            animator.speed = 1;
            paused = false;
        }
        private void OnScrubberMouseStateChange(Event_ScrubberMouseStateChangedArguments args)
        {
            if (args.scrubBegan)
            {
                // Starting a scrub drops any waiting activation and suppression, so old pause
                // state does not act after the user moves the timeline.
                subBeatToActivateOnResume = null;
                subBeatToSupressOnResume = null;
                scrubInProgress = true;
            } 
            else
            {
                scrubInProgress = false;
            }
        }

    }
}
