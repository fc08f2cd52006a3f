using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the app entered the model solo mode.
    /// </summary>
    public class UIEvent_SetModeModelSolo : BaseEvent
    {
        public UIEvent_SetModeModelSolo()
        { }
    }
}
