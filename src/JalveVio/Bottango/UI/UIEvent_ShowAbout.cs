using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the about menu.
    /// </summary>
    public class UIEvent_ShowAbout : BaseEvent
    {
        public UIEvent_ShowAbout()
        { }
    }
}
