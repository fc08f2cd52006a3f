using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the what's new menu was dismissed.
    /// </summary>
    public class UIEvent_DismissWhatsNew : BaseEvent
    {
        public UIEvent_DismissWhatsNew()
        { }
    }
}
