using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the what's new menu.
    /// </summary>
    public class UIEvent_ShowWhatsNew : BaseEvent
    {
        public UIEvent_ShowWhatsNew()
        { }
    }
}
