using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the driver targets of a jog that may be keyframed, and the soloed dimension if any.
    /// </summary>
    public class UIEvent_KeyframeEligableJogBegan : BaseEvent
    {
        public List<IAnimatableDriverTarget> targets { get; }
        public int? soloedDimensionalIndex { get; }

        public UIEvent_KeyframeEligableJogBegan(List<IAnimatableDriverTarget> targets, int? soloedDimensionalIndex = null)
        {
            this.targets = targets;
            this.soloedDimensionalIndex = soloedDimensionalIndex;
        }
    }
}
