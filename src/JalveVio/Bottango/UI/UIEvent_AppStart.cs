using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent once the app has started.
    /// </summary>
    public class UIEvent_AppStart : BaseEvent
    {
        public UIEvent_AppStart()
        { }
    }
}
