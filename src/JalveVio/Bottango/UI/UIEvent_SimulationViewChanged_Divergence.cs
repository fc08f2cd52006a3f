using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the simulation view switched to showing divergence.
    /// </summary>
    public class UIEvent_SimulationViewChanged_Divergence : BaseEvent
    {
        public UIEvent_SimulationViewChanged_Divergence()
        { }
    }
}
