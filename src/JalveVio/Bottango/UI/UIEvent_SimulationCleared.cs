using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the simulation was cleared.
    /// </summary>
    public class UIEvent_SimulationCleared : BaseEvent
    {
        public UIEvent_SimulationCleared()
        { }
    }
}
