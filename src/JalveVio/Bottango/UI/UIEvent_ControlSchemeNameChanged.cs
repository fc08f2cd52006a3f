using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the name of a control scheme changed.
    /// </summary>
    public class UIEvent_ControlSchemeNameChanged : BaseEvent
    {
        public UIEvent_ControlSchemeNameChanged()
        { }
    }
}
