using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a pose mixer, the target pose added to it and its index.
    /// </summary>
    public class UIEvent_PoseMixerTargetPoseAdded : BaseEvent
    {
        public PoseMixer poseMixer { get; }
        public TargetPose targetPose { get; }
        public int index { get; }

        public UIEvent_PoseMixerTargetPoseAdded(PoseMixer poseMixer, TargetPose targetPose, int index)
        {
            this.poseMixer = poseMixer;
            this.targetPose = targetPose;
            this.index = index;
        }
    }
}
