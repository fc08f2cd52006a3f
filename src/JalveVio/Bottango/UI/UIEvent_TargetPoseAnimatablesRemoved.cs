using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a target pose and the animatables removed from it.
    /// </summary>
    public class UIEvent_TargetPoseAnimatablesRemoved : BaseEvent
    {
        public TargetPose targetPose { get; }
        public List<IAnimatable> animatables { get; }

        public UIEvent_TargetPoseAnimatablesRemoved(TargetPose targetPose, List<IAnimatable> animatables)
        {
            this.targetPose = targetPose;
            this.animatables = animatables;
        }
    }
}
