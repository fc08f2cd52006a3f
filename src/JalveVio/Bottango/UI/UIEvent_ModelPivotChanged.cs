using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the part whose model pivot changed.
    /// </summary>
    public class UIEvent_ModelPivotChanged : BaseEvent
    {
        public Part part { get; }

        public UIEvent_ModelPivotChanged(Part part)
        {
            this.part = part;
        }
    }
}
