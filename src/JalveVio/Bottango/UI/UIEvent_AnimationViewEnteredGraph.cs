using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the animation view switched to the graph.
    /// </summary>
    public class UIEvent_AnimationViewEnteredGraph : BaseEvent
    {
        public UIEvent_AnimationViewEnteredGraph()
        { }
    }
}
