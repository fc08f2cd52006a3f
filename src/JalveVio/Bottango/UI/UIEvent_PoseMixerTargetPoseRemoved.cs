using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a pose mixer and the target pose removed from it.
    /// </summary>
    public class UIEvent_PoseMixerTargetPoseRemoved : BaseEvent
    {
        public PoseMixer poseMixer { get; }
        public TargetPose targetPose { get; }

        public UIEvent_PoseMixerTargetPoseRemoved(PoseMixer poseMixer, TargetPose targetPose)
        {
            this.poseMixer = poseMixer;
            this.targetPose = targetPose;
        }
    }
}
