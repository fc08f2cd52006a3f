using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when configuring a control map was completed.
    /// </summary>
    public class UIEvent_ControlMapConfigurationCompleted : BaseEvent
    {
        public UIEvent_ControlMapConfigurationCompleted()
        { }
    }
}
