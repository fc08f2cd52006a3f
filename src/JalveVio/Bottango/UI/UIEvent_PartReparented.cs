/*
 * Event carrying a Part and a second Part in newParent, both fixed at construction through
 * get-only properties.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_PartReparented : BaseEvent
    {
        public Part part { get; }
        public Part newParent { get; }

        public UIEvent_PartReparented(Part part, Part newParent)
        {
            this.part = part;
            this.newParent = newParent;
        }
    }
}
