using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when picking a bridge controller ended.
    /// </summary>
    public class UIEvent_BridgeIndicationEnd : BaseEvent
    {
        public UIEvent_BridgeIndicationEnd()
        { }
    }
}
