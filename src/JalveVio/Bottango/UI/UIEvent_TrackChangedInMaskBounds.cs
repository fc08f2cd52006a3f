using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a track and whether its keyframes are inside the mask bounds.
    /// </summary>
    public class UIEvent_TrackChangedInMaskBounds : BaseEvent
    {
        public BotAnimationTrack track { get; }
        public bool inBounds { get; }

        public UIEvent_TrackChangedInMaskBounds(BotAnimationTrack track, bool inBounds)
        {
            this.track = track;
            this.inBounds = inBounds;
        }
    }
}
