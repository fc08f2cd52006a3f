using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the list of supporters was updated.
    /// </summary>
    public class UIEvent_SupportersUpdated : BaseEvent
    {
        public UIEvent_SupportersUpdated()
        { }
    }
}
