using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the pose blend whose dimensions changed.
    /// </summary>
    public class UIEvent_PoseBlendChangedDimensions : BaseEvent
    {
        public PoseBlend poseBlend { get; }

        public UIEvent_PoseBlendChangedDimensions(PoseBlend poseBlend)
        {
            this.poseBlend = poseBlend;
        }
    }
}
