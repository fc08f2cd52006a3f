using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent so views reset before an animation clip is drawn.
    /// </summary>
    public class UIEvent_ResetForAnimationClip : BaseEvent
    {
        public UIEvent_ResetForAnimationClip()
        { }
    }
}
