using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the animatables restored to a target pose, and that pose.
    /// </summary>
    public class UIEvent_PoseAnimatablesRestored : BaseEvent
    {
        public List<IAnimatable> animatables { get; }
        public TargetPose targetPose { get; }

        public UIEvent_PoseAnimatablesRestored(List<IAnimatable> animatables, TargetPose targetPose)
        {
            this.animatables = animatables;
            this.targetPose = targetPose;
        }
    }
}
