using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Asks the player to move the playhead to a frame or a playtime; the flags set after creation
    /// say how (an API call may jog, then play or record).
    /// </summary>
    public class UIEvent_AttemptSetPlaytime : BaseEvent
    {
        public int frame { get; }
        public long playtime { get; }
        public bool usePlaytime { get; }
        public bool playAudioPreview { get; }
        public bool isScrubDrag { get; }

        public bool isAPICalled { get; set; }
        public bool playOnComplete { get; set; }
        public bool recordOnComplete { get; set; }
        public int? setSeekJogDuration { get; set; }
        public int? setSeekJogWiggle { get; set; }

        /// <summary>
        /// A frame of the selected clip; its playtime is taken at the clip's frame rate.
        /// </summary>
        public UIEvent_AttemptSetPlaytime(int frame, bool playAudioPreview, bool isScrubDrag = false)
        {
            this.frame = frame;
            playtime = AnimationTimeUtils.FrameToMS(frame, AnimationManager.Instance.selectedAnimationClip.FPS);
            this.playAudioPreview = playAudioPreview;
            this.isScrubDrag = isScrubDrag;
        }

        /// <summary>
        /// A playtime in milliseconds.
        /// </summary>
        public UIEvent_AttemptSetPlaytime(long playtime, bool playAudioPreview, bool isScrubDrag = false)
        {
            this.playtime = playtime;
            usePlaytime = true;
            this.playAudioPreview = playAudioPreview;
            this.isScrubDrag = isScrubDrag;
        }
    }
}
