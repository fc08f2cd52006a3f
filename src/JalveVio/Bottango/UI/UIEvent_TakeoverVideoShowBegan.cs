using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a full screen video began showing.
    /// </summary>
    public class UIEvent_TakeoverVideoShowBegan : BaseEvent
    {
        public UIEvent_TakeoverVideoShowBegan()
        { }
    }
}
