using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a pose blend, the weight point added to it and its index.
    /// </summary>
    public class UIEvent_PoseBlendTargetPoseAdded : BaseEvent
    {
        public PoseBlend poseBlend { get; }
        public PoseBlend.PoseBlendWeightPoint weightPoint { get; }
        public int index { get; }

        public UIEvent_PoseBlendTargetPoseAdded(PoseBlend poseBlend, PoseBlend.PoseBlendWeightPoint weightPoint, int index)
        {
            this.poseBlend = poseBlend;
            this.weightPoint = weightPoint;
            this.index = index;
        }
    }
}
