using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the new duration of the selected clip, in frames.
    /// </summary>
    public class UIEvent_AnimationDurationChanged : BaseEvent
    {
        public int durationInFrames { get; }

        public UIEvent_AnimationDurationChanged(int durationInFrames)
        {
            this.durationInFrames = durationInFrames;
        }
    }
}
