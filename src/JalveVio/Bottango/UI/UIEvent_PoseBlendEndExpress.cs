using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the pose blend that stopped expressing its poses.
    /// </summary>
    public class UIEvent_PoseBlendEndExpress : BaseEvent
    {
        public PoseBlend poseBlend { get; }

        public UIEvent_PoseBlendEndExpress(PoseBlend poseBlend)
        {
            this.poseBlend = poseBlend;
        }
    }
}
