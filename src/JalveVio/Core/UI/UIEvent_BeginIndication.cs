using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent when an indication began, during which views hold their input.
    /// </summary>
    public class UIEvent_BeginIndication : BaseEvent
    {
        public UIEvent_BeginIndication()
        { }
    }
}
