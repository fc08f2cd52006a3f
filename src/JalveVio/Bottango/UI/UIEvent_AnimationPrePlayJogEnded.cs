using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the jog to the start position before playing ended.
    /// </summary>
    public class UIEvent_AnimationPrePlayJogEnded : BaseEvent
    {
        public UIEvent_AnimationPrePlayJogEnded()
        { }
    }
}
