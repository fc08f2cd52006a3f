using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the jog to the start position before playing began.
    /// </summary>
    public class UIEvent_AnimationPrePlayJogBegan : BaseEvent
    {
        public UIEvent_AnimationPrePlayJogBegan()
        { }
    }
}
