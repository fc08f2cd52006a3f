using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the media effector that was removed.
    /// </summary>
    public class UIEvent_MediaEffectorRemoved : BaseEvent
    {
        public BotMediaEffector mediaEffector { get; }

        public UIEvent_MediaEffectorRemoved(BotMediaEffector mediaEffector)
        {
            this.mediaEffector = mediaEffector;
        }
    }
}
