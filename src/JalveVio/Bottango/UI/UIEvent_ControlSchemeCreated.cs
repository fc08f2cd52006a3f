using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a control scheme was created.
    /// </summary>
    public class UIEvent_ControlSchemeCreated : BaseEvent
    {
        public UIEvent_ControlSchemeCreated()
        { }
    }
}
