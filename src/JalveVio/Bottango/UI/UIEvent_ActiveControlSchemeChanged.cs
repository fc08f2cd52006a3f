using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a different control scheme became the active one.
    /// </summary>
    public class UIEvent_ActiveControlSchemeChanged : BaseEvent
    {
        public UIEvent_ActiveControlSchemeChanged()
        { }
    }
}
