using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when editing of a control map ended.
    /// </summary>
    public class UIEvent_ControlMapEditingEnded : BaseEvent
    {
        public UIEvent_ControlMapEditingEnded()
        { }
    }
}
