/*
 * Event data holding the list of removed animation tracks. The list is stored as passed.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the animation tracks that were removed.
    /// </summary>
    public class UIEvent_AnimationTracksRemoved : BaseEvent
    {
        public List<BotAnimationTrack> animationTracks { get; }

        public UIEvent_AnimationTracksRemoved(List<BotAnimationTrack> animationTracks)
        {
            this.animationTracks = animationTracks;
        }
    }
}
