using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when editing of a control map began.
    /// </summary>
    public class UIEvent_ControlMapEditingBegan : BaseEvent
    {
        public UIEvent_ControlMapEditingBegan()
        { }
    }
}
