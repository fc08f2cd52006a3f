using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the clip whose name changed.
    /// </summary>
    public class UIEvent_AnimationClipNameChanged : BaseEvent
    {
        public BotAnimationClip clip { get; }

        public UIEvent_AnimationClipNameChanged(BotAnimationClip clip)
        {
            this.clip = clip;
        }
    }
}
