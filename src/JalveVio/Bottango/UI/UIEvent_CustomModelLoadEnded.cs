using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when loading custom models ended.
    /// </summary>
    public class UIEvent_CustomModelLoadEnded : BaseEvent
    {
        public UIEvent_CustomModelLoadEnded()
        { }
    }
}
