using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the video effector whose display should resume.
    /// </summary>
    public class UIEvent_VideoEffectorResumeDisplay : BaseEvent
    {
        public BotVideoEffector videoEffector { get; }

        public UIEvent_VideoEffectorResumeDisplay(BotVideoEffector videoEffector)
        {
            this.videoEffector = videoEffector;
        }
    }
}
