using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the video player that finished seeking.
    /// </summary>
    public class UIEvent_VideoPlayerSeekEnded : BaseEvent
    {
        public VideoPlaybackMonobehaviour playback { get; }

        public UIEvent_VideoPlayerSeekEnded(VideoPlaybackMonobehaviour playback)
        {
            this.playback = playback;
        }
    }
}
