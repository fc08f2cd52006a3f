using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a control scheme was removed.
    /// </summary>
    public class UIEvent_ControlSchemeRemoved : BaseEvent
    {
        public UIEvent_ControlSchemeRemoved()
        { }
    }
}
