using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the IK chain whose animation lock changed and whether it is locked.
    /// </summary>
    public class UIEvent_IKLockChanged : BaseEvent
    {
        public IKChain iKChain { get; }
        public bool locked { get; }

        public UIEvent_IKLockChanged(IKChain iKChain, bool locked)
        {
            this.iKChain = iKChain;
            this.locked = locked;
        }
    }
}
