using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when whether media plays on hardware changed.
    /// </summary>
    public class UIEvent_MediaPlayOnHardwareChanged : BaseEvent
    {
        public UIEvent_MediaPlayOnHardwareChanged()
        { }
    }
}
