using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a simulation completed.
    /// </summary>
    public class UIEvent_SimulationComplete : BaseEvent
    {
        public UIEvent_SimulationComplete()
        { }
    }
}
