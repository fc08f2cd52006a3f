using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the tutorial sequence that was completed.
    /// </summary>
    public class UIEvent_TutorialSequenceCompleted : BaseEvent
    {
        public TutorialSequence sequence { get; }

        public UIEvent_TutorialSequenceCompleted(TutorialSequence sequence)
        {
            this.sequence = sequence;
        }
    }
}
