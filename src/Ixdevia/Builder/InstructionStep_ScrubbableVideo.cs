using UnityEngine;
using UnityEngine.Video;

namespace Ixdevia.Builder
{
    /// <summary>
    /// A step that plays a video the user can pause and resume; the video player renders into its
    /// target texture, which the video menu shows. The step can be completed once the video has
    /// played to its end.
    /// </summary>
    public class InstructionStep_ScrubbableVideo : BaseInstructionStep
    {
        [SerializeField]
        public VideoPlayer videoPlayer;

        private bool playedThrough;

        public override bool Ready => CanProgress;

        public override bool CanProgress => playedThrough;

        public override void StartStep(InstructionChapter parentChapter)
        {
            base.StartStep(parentChapter);
            playedThrough = false;
            videoPlayer.loopPointReached += OnVideoEnded;
            Event_BeatPause.onEventFired += Pause;
            Event_BeatResume.onEventFired += Resume;
            videoPlayer.Play();
            Event_StepContentStarted.CastEvent(new Event_StepContentStartedArguments(this));
        }

        public override void Dispose()
        {
            base.Dispose();
            videoPlayer.loopPointReached -= OnVideoEnded;
            Event_BeatPause.onEventFired -= Pause;
            Event_BeatResume.onEventFired -= Resume;
            videoPlayer.Stop();
        }

        private void OnVideoEnded(VideoPlayer source)
        {
            if (!playedThrough)
            {
                playedThrough = true;
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(this));
            }
        }

        private void Pause(Event_BeatPauseArguments arguments)
        {
            videoPlayer.Pause();
            paused = true;
        }

        private void Resume(Event_BeatResumeArguments arguments)
        {
            videoPlayer.Play();
            paused = false;
        }
    }
}
