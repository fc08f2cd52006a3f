using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the target pose that is now being set.
    /// </summary>
    public class UIEvent_BeginSetTargetPose : BaseEvent
    {
        public TargetPose targetPose { get; }

        public UIEvent_BeginSetTargetPose(TargetPose targetPose)
        {
            this.targetPose = targetPose;
        }
    }
}
