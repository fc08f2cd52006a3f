using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the animation view switched to simulation.
    /// </summary>
    public class UIEvent_AnimationViewEnteredSimulate : BaseEvent
    {
        public UIEvent_AnimationViewEnteredSimulate()
        { }
    }
}
