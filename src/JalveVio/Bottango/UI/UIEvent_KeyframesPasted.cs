using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when keyframes were pasted.
    /// </summary>
    public class UIEvent_KeyframesPasted : BaseEvent
    {
        public UIEvent_KeyframesPasted()
        { }
    }
}
