using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the duration of a jog that locks scrubbing, and the frames it goes from and to.
    /// </summary>
    public class UIEvent_ScrubLock : BaseEvent
    {
        public long inProgressDuration { get; }
        public int previousFrame { get; }
        public int selectedFrame { get; }

        public UIEvent_ScrubLock(long inProgressDuration, int previousFrame, int selectedFrame)
        {
            this.inProgressDuration = inProgressDuration;
            this.previousFrame = previousFrame;
            this.selectedFrame = selectedFrame;
        }
    }
}
