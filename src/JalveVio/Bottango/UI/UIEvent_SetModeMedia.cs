using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the app entered the media mode.
    /// </summary>
    public class UIEvent_SetModeMedia : BaseEvent
    {
        public UIEvent_SetModeMedia()
        { }
    }
}
