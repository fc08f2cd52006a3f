using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the media select modal.
    /// </summary>
    public class UIEvent_HideMediaSelectModal : BaseEvent
    {
        public UIEvent_HideMediaSelectModal()
        { }
    }
}
