using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the button to create an animation track was clicked.
    /// </summary>
    public class UIEvent_CreateAnimationTrackClicked : BaseEvent
    {
        public UIEvent_CreateAnimationTrackClicked()
        { }
    }
}
