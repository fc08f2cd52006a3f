using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the track whose cell was expanded or collapsed, and its new state.
    /// </summary>
    public class UIEvent_AnimationTrackExpansionChanged : BaseEvent
    {
        public BotAnimationTrack targetTrack { get; }
        public bool isExpanded { get; }

        public UIEvent_AnimationTrackExpansionChanged(BotAnimationTrack targetTrack, bool isExpanded)
        {
            this.targetTrack = targetTrack;
            this.isExpanded = isExpanded;
        }
    }
}
