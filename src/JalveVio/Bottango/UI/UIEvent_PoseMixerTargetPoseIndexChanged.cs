using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a pose mixer and the target pose whose index in it changed.
    /// </summary>
    public class UIEvent_PoseMixerTargetPoseIndexChanged : BaseEvent
    {
        public PoseMixer poseMixer { get; }
        public TargetPose targetPose { get; }

        public UIEvent_PoseMixerTargetPoseIndexChanged(PoseMixer poseMixer, TargetPose targetPose)
        {
            this.poseMixer = poseMixer;
            this.targetPose = targetPose;
        }
    }
}
