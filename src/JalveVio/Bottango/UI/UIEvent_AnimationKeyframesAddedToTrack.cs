/*
 * Event data naming a track and the keyframes just added to it. Both are kept by reference exactly
 * as passed.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the track and the keyframes added to it.
    /// </summary>
    public class UIEvent_AnimationKeyframesAddedToTrack : BaseEvent
    {
        public BotAnimationTrack animationTrack { get; }
        public List<BotKeyframe> keyframes { get; }

        public UIEvent_AnimationKeyframesAddedToTrack(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes)
        {
            this.animationTrack = animationTrack;
            this.keyframes = keyframes;
        }
    }
}
