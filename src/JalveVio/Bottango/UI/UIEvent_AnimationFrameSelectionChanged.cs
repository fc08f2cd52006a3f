using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the selected frame of the animation changed.
    /// </summary>
    public class UIEvent_AnimationFrameSelectionChanged : BaseEvent
    {
        public UIEvent_AnimationFrameSelectionChanged()
        { }
    }
}
