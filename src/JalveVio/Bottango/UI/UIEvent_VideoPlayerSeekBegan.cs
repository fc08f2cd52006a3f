using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the video player that began seeking.
    /// </summary>
    public class UIEvent_VideoPlayerSeekBegan : BaseEvent
    {
        public VideoPlaybackMonobehaviour playback { get; }

        public UIEvent_VideoPlayerSeekBegan(VideoPlaybackMonobehaviour playback)
        {
            this.playback = playback;
        }
    }
}
