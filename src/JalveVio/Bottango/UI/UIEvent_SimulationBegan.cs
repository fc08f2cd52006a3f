using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when a simulation began.
    /// </summary>
    public class UIEvent_SimulationBegan : BaseEvent
    {
        public UIEvent_SimulationBegan()
        { }
    }
}
