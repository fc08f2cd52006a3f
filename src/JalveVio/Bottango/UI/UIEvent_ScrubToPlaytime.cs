using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the playtime in milliseconds that playback has reached.
    /// </summary>
    public class UIEvent_ScrubToPlaytime : BaseEvent
    {
        public long playtime { get; }

        public UIEvent_ScrubToPlaytime(long playtime)
        {
            this.playtime = playtime;
        }
    }
}
