using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the physics chain that was destroyed.
    /// </summary>
    public class UIEvent_PhysicsChainDestroyed : BaseEvent
    {
        public PhysicsChain chain { get; }

        public UIEvent_PhysicsChainDestroyed(PhysicsChain chain)
        {
            this.chain = chain;
        }
    }
}
