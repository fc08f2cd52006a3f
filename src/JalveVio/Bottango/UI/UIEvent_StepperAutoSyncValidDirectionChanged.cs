using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the stepper whose valid auto sync direction changed.
    /// </summary>
    public class UIEvent_StepperAutoSyncValidDirectionChanged : BaseEvent
    {
        public Stepper stepper { get; }

        public UIEvent_StepperAutoSyncValidDirectionChanged(Stepper stepper)
        {
            this.stepper = stepper;
        }
    }
}
