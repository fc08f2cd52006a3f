using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the simulation view switched to showing the simulation only.
    /// </summary>
    public class UIEvent_SimulationViewChanged_SimOnly : BaseEvent
    {
        public UIEvent_SimulationViewChanged_SimOnly()
        { }
    }
}
