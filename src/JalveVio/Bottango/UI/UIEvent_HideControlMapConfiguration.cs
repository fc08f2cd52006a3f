using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the control map configuration.
    /// </summary>
    public class UIEvent_HideControlMapConfiguration : BaseEvent
    {
        public UIEvent_HideControlMapConfiguration()
        { }
    }
}
