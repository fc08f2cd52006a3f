/*
 * Event data naming a track, some of its keyframes that changed, and whether their frames moved.
 * The second constructor covers the single-keyframe case.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a track, its keyframes that changed, and whether their frames (times) moved.
    /// </summary>
    public class UIEvent_AnimationKeyframesChanged : BaseEvent
    {
        public BotAnimationTrack animationTrack { get; }
        public List<BotKeyframe> keyframes { get; }
        public bool timeChanged { get; }

        public UIEvent_AnimationKeyframesChanged(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes, bool timeChanged)
        {
            this.animationTrack = animationTrack;
            this.keyframes = keyframes;
            this.timeChanged = timeChanged;
        }

        /// <summary>
        /// The track is taken from the keyframe itself, and the keyframe is wrapped in a new
        /// one-item list.
        /// </summary>
        public UIEvent_AnimationKeyframesChanged(BotKeyframe keyframe, bool timeChanged)
            : this(keyframe.animationTrack, new List<BotKeyframe>() { keyframe }, timeChanged)
        { }
    }
}
