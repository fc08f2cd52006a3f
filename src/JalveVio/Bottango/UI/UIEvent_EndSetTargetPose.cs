using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the target pose that is no longer being set, and whether it was saved.
    /// </summary>
    public class UIEvent_EndSetTargetPose : BaseEvent
    {
        public TargetPose targetPose { get; }
        public bool save { get; }

        public UIEvent_EndSetTargetPose(TargetPose targetPose, bool save)
        {
            this.targetPose = targetPose;
            this.save = save;
        }
    }
}
