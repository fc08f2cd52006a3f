using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the record range of the animation view changed.
    /// </summary>
    public class UIEvent_AnimtionViewRecordRangeChanged : BaseEvent
    {
        public UIEvent_AnimtionViewRecordRangeChanged()
        { }
    }
}
