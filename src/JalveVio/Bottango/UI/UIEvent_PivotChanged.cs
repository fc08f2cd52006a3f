/*
 * Event carrying a ToolsManager.Pivot value, fixed at construction through a get-only property.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_PivotChanged : BaseEvent
    {
        public ToolsManager.Pivot activePivot { get; }

        public UIEvent_PivotChanged(ToolsManager.Pivot activePivot)
        {
            this.activePivot = activePivot;
        }
    }
}
