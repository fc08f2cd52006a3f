using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the part that was locked or unlocked.
    /// </summary>
    public class UIEvent_PartLockChanged : BaseEvent
    {
        public Part part { get; }

        public UIEvent_PartLockChanged(Part part)
        {
            this.part = part;
        }
    }
}
