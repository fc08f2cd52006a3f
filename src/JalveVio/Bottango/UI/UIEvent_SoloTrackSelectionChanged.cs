using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the soloed tracks that were added and removed, and all soloed tracks now.
    /// </summary>
    public class UIEvent_SoloTrackSelectionChanged : BaseEvent
    {
        public List<BotAnimationTrack> addedTracks { get; }
        public List<BotAnimationTrack> removedTracks { get; }
        public List<BotAnimationTrack> currentTracks { get; }

        public UIEvent_SoloTrackSelectionChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks, List<BotAnimationTrack> currentTracks)
        {
            this.addedTracks = addedTracks;
            this.removedTracks = removedTracks;
            this.currentTracks = currentTracks;
        }
    }
}
