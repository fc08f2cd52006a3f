using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the settings.
    /// </summary>
    public class UIEvent_ShowSettings : BaseEvent
    {
        public UIEvent_ShowSettings()
        { }
    }
}
