using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the app entered the hardware mode.
    /// </summary>
    public class UIEvent_SetModeHardware : BaseEvent
    {
        public UIEvent_SetModeHardware()
        { }
    }
}
