/*
 * Event data naming a track and the keyframes taken off it. The list is kept by reference as
 * passed.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the track and the keyframes removed from it.
    /// </summary>
    public class UIEvent_AnimationKeyframesRemovedFromTrack : BaseEvent
    {
        public BotAnimationTrack animationTrack { get; }
        public List<BotKeyframe> keyframes { get; }

        public UIEvent_AnimationKeyframesRemovedFromTrack(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes)
        {
            this.animationTrack = animationTrack;
            this.keyframes = keyframes;
        }
    }
}
