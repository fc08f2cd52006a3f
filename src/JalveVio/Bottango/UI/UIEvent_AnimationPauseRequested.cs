using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a pause of the playing animation was requested.
    /// </summary>
    public class UIEvent_AnimationPauseRequested : BaseEvent
    {
        public UIEvent_AnimationPauseRequested()
        { }
    }
}
