/*
 * Event carrying a Part and an integer newIndex, both set once in the constructor and read-only
 * afterwards.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_PartIndexChanged : BaseEvent
    {
        public Part part { get; }
        public int newIndex { get; }

        public UIEvent_PartIndexChanged(Part part, int newIndex)
        {
            this.part = part;
            this.newIndex = newIndex;
        }
    }
}
