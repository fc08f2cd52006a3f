using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the media effector whose status was updated.
    /// </summary>
    public class UIEvent_MediaEffectorStatusUpdated : BaseEvent
    {
        public BotMediaEffector mediaEffector { get; }

        public UIEvent_MediaEffectorStatusUpdated(BotMediaEffector mediaEffector)
        {
            this.mediaEffector = mediaEffector;
        }
    }
}
