using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when animation playback has stopped.
    /// </summary>
    public class UIEvent_AnimationStoppedPlaying : BaseEvent
    {
        public UIEvent_AnimationStoppedPlaying()
        { }
    }
}
