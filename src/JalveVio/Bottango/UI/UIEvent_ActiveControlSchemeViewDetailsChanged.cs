using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the details shown for the active control scheme changed.
    /// </summary>
    public class UIEvent_ActiveControlSchemeViewDetailsChanged : BaseEvent
    {
        public UIEvent_ActiveControlSchemeViewDetailsChanged()
        { }
    }
}
