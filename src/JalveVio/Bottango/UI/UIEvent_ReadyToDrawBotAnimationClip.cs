using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the selected animation clip is ready to be drawn.
    /// </summary>
    public class UIEvent_ReadyToDrawBotAnimationClip : BaseEvent
    {
        public UIEvent_ReadyToDrawBotAnimationClip()
        { }
    }
}
