using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the video effector whose display should pause.
    /// </summary>
    public class UIEvent_VideoEffectorPauseDisplay : BaseEvent
    {
        public BotVideoEffector videoEffector { get; }

        public UIEvent_VideoEffectorPauseDisplay(BotVideoEffector videoEffector)
        {
            this.videoEffector = videoEffector;
        }
    }
}
