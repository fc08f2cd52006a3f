using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to show the connection port modal.
    /// </summary>
    public class UIEvent_ShowBoltConnectionPortModal : BaseEvent
    {
        public UIEvent_ShowBoltConnectionPortModal()
        { }
    }
}
