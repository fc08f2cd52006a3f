using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the clip whose curves began to be cached.
    /// </summary>
    public class UIEvent_PrecacheCurvesBegan : BaseEvent
    {
        public BotAnimationClip clip { get; }

        public UIEvent_PrecacheCurvesBegan(BotAnimationClip clip)
        {
            this.clip = clip;
        }
    }
}
