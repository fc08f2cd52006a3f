using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the animation clip that was removed.
    /// </summary>
    public class UIEvent_BotAnimationClipRemoved : BaseEvent
    {
        public BotAnimationClip clip { get; }

        public UIEvent_BotAnimationClipRemoved(BotAnimationClip clip)
        {
            this.clip = clip;
        }
    }
}
