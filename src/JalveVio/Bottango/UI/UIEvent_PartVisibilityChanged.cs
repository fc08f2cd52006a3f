using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the part that was shown or hidden.
    /// </summary>
    public class UIEvent_PartVisibilityChanged : BaseEvent
    {
        public Part part { get; }

        public UIEvent_PartVisibilityChanged(Part part)
        {
            this.part = part;
        }
    }
}
