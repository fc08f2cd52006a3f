using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the undo stack was cleared.
    /// </summary>
    public class UIEvent_UndoStackCleared : BaseEvent
    {
        public UIEvent_UndoStackCleared()
        { }
    }
}
