using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent so the colors of the animation tracks are rebuilt.
    /// </summary>
    public class UIEvent_RebuildAnimationTrackColors : BaseEvent
    {
        public UIEvent_RebuildAnimationTrackColors()
        { }
    }
}
