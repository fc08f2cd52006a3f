using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the local API server has received a request.
    /// </summary>
    public class UIEvent_APIRequestRecieved : BaseEvent
    {
        public UIEvent_APIRequestRecieved()
        { }
    }
}
