using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the target pose whose changes were committed.
    /// </summary>
    public class UIEvent_TargetPoseChangesCommited : BaseEvent
    {
        public TargetPose targetPose { get; }

        public UIEvent_TargetPoseChangesCommited(TargetPose targetPose)
        {
            this.targetPose = targetPose;
        }
    }
}
