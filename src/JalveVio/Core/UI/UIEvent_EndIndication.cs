using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent when an indication ended.
    /// </summary>
    public class UIEvent_EndIndication : BaseEvent
    {
        public UIEvent_EndIndication()
        { }
    }
}
