using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a pose blend and its weight points that changed.
    /// </summary>
    public class UIEvent_PoseBlendWeightPointChanged : BaseEvent
    {
        public PoseBlend poseBlend { get; }
        public List<PoseBlend.PoseBlendWeightPoint> weightPoints { get; }

        public UIEvent_PoseBlendWeightPointChanged(PoseBlend poseBlend, List<PoseBlend.PoseBlendWeightPoint> weightPoints)
        {
            this.poseBlend = poseBlend;
            this.weightPoints = weightPoints;
        }
    }
}
