using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when dragging the playhead ended.
    /// </summary>
    public class UIEvent_ScrubDragEnded : BaseEvent
    {
        public UIEvent_ScrubDragEnded()
        { }
    }
}
