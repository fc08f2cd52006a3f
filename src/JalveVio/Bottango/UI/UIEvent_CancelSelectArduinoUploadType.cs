using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when choosing a firmware upload type was cancelled.
    /// </summary>
    public class UIEvent_CancelSelectArduinoUploadType : BaseEvent
    {
        public UIEvent_CancelSelectArduinoUploadType()
        { }
    }
}
