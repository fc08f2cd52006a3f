using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the order of the animation tracks changed.
    /// </summary>
    public class UIEvent_AnimationTracksIndexesChanged : BaseEvent
    {
        public UIEvent_AnimationTracksIndexesChanged()
        { }
    }
}
