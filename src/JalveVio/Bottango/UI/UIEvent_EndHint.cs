using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the shown hint should end.
    /// </summary>
    public class UIEvent_EndHint : BaseEvent
    {
        public UIEvent_EndHint()
        { }
    }
}
