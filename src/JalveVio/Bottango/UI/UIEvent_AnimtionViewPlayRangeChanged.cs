using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the play range of the animation view changed.
    /// </summary>
    public class UIEvent_AnimtionViewPlayRangeChanged : BaseEvent
    {
        public UIEvent_AnimtionViewPlayRangeChanged()
        { }
    }
}
