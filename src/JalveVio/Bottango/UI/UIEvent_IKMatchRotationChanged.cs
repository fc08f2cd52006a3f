using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the IK chain and whether it now matches its target's rotation.
    /// </summary>
    public class UIEvent_IKMatchRotationChanged : BaseEvent
    {
        public IKChain iKChain { get; }
        public bool matchRotation { get; }

        public UIEvent_IKMatchRotationChanged(IKChain iKChain, bool matchRotation)
        {
            this.iKChain = iKChain;
            this.matchRotation = matchRotation;
        }
    }
}
