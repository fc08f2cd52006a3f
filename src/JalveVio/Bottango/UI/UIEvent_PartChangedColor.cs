using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the part whose color changed.
    /// </summary>
    public class UIEvent_PartChangedColor : BaseEvent
    {
        public Part part { get; }

        public UIEvent_PartChangedColor(Part part)
        {
            this.part = part;
        }
    }
}
