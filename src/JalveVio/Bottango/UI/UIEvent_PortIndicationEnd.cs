using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when picking a port ended.
    /// </summary>
    public class UIEvent_PortIndicationEnd : BaseEvent
    {
        public UIEvent_PortIndicationEnd()
        { }
    }
}
