using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the animatables now selected in a target pose.
    /// </summary>
    public class UIEvent_PoseAnimatableSelectionChanged : BaseEvent
    {
        public List<IAnimatable> animatables { get; }

        public UIEvent_PoseAnimatableSelectionChanged(List<IAnimatable> animatables)
        {
            this.animatables = animatables;
        }
    }
}
