using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the playtime that playback has reached, in seconds; it is sent with milliseconds.
    /// </summary>
    public class UIEvent_ScrubToPlaytime : BaseEvent
    {
        public float playtime { get; }

        public UIEvent_ScrubToPlaytime(long playtimeInMS)
        {
            this.playtime = playtimeInMS / 1000f;
        }
    }
}
