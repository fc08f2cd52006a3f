using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the zoom of the animation timeline changed.
    /// </summary>
    public class UIEvent_AnimationTimeFrameZoomChanged : BaseEvent
    {
        public UIEvent_AnimationTimeFrameZoomChanged()
        { }
    }
}
