using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when animation playback has started.
    /// </summary>
    public class UIEvent_AnimationBeganPlaying : BaseEvent
    {
        public UIEvent_AnimationBeganPlaying()
        { }
    }
}
