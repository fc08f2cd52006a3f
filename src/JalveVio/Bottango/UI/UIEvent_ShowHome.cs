using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the home menu.
    /// </summary>
    public class UIEvent_ShowHome : BaseEvent
    {
        public UIEvent_ShowHome()
        { }
    }
}
