using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the newly selected animation clip and the one selected before.
    /// </summary>
    public class UIEvent_BotAnimationClipSelected : BaseEvent
    {
        public BotAnimationClip selectedClip { get; }
        public BotAnimationClip previousClip { get; }

        public UIEvent_BotAnimationClipSelected(BotAnimationClip selectedClip, BotAnimationClip previousClip)
        {
            this.selectedClip = selectedClip;
            this.previousClip = previousClip;
        }
    }
}
