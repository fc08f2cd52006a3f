using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the app entered the configure mode.
    /// </summary>
    public class UIEvent_SetModeConfigure : BaseEvent
    {
        public UIEvent_SetModeConfigure()
        { }
    }
}
