using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the range offset post processor that was created.
    /// </summary>
    public class UIEvent_MotorRangeOffsetCreated : BaseEvent
    {
        public EffectorRangeOffsetPostProcessor postProcessor { get; }

        public UIEvent_MotorRangeOffsetCreated(EffectorRangeOffsetPostProcessor postProcessor)
        {
            this.postProcessor = postProcessor;
        }
    }
}
