using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the project has unsaved changes.
    /// </summary>
    public class UIEvent_SaveStateDirty : BaseEvent
    {
        public UIEvent_SaveStateDirty()
        { }
    }
}
