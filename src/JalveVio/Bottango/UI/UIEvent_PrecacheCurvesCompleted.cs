using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the clip whose curves have been cached.
    /// </summary>
    public class UIEvent_PrecacheCurvesCompleted : BaseEvent
    {
        public BotAnimationClip clip { get; }

        public UIEvent_PrecacheCurvesCompleted(BotAnimationClip clip)
        {
            this.clip = clip;
        }
    }
}
