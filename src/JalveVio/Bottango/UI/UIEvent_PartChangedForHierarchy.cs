/*
 * Event carrying a Part, set once in the constructor and exposed read-only.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_PartChangedForHierarchy : BaseEvent
    {
        public Part part { get; }

        public UIEvent_PartChangedForHierarchy(Part part)
        {
            this.part = part;
        }
    }
}
