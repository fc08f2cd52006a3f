using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the app entered the animate mode.
    /// </summary>
    public class UIEvent_SetModeAnimate : BaseEvent
    {
        public UIEvent_SetModeAnimate()
        { }
    }
}
