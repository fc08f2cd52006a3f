using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the driver targets of a jog that a target pose can take.
    /// </summary>
    public class UIEvent_PoseEligableJogBegan : BaseEvent
    {
        public List<IAnimatableDriverTarget> targets { get; }

        public UIEvent_PoseEligableJogBegan(List<IAnimatableDriverTarget> targets)
        {
            this.targets = targets;
        }
    }
}
