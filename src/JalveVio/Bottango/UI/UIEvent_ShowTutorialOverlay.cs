using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the tutorial sequence to show the overlay for.
    /// </summary>
    public class UIEvent_ShowTutorialOverlay : BaseEvent
    {
        public TutorialSequence sequence { get; }

        public UIEvent_ShowTutorialOverlay(TutorialSequence sequence)
        {
            this.sequence = sequence;
        }
    }
}
