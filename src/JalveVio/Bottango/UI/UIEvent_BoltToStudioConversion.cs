using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a project was converted for the studio.
    /// </summary>
    public class UIEvent_BoltToStudioConversion : BaseEvent
    {
        public UIEvent_BoltToStudioConversion()
        { }
    }
}
