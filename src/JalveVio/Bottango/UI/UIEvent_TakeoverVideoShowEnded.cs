using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a full screen video stopped showing.
    /// </summary>
    public class UIEvent_TakeoverVideoShowEnded : BaseEvent
    {
        public UIEvent_TakeoverVideoShowEnded()
        { }
    }
}
