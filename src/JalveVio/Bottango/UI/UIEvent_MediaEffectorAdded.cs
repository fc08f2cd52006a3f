using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the media effector that was added.
    /// </summary>
    public class UIEvent_MediaEffectorAdded : BaseEvent
    {
        public BotMediaEffector mediaEffector { get; }

        public UIEvent_MediaEffectorAdded(BotMediaEffector mediaEffector)
        {
            this.mediaEffector = mediaEffector;
        }
    }
}
