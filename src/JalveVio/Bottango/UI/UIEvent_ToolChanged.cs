/*
 * Event carrying a ToolsManager.Tool value, fixed at construction through a get-only property.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_ToolChanged : BaseEvent
    {
        public ToolsManager.Tool activeTool { get; }

        public UIEvent_ToolChanged(ToolsManager.Tool activeTool)
        {
            this.activeTool = activeTool;
        }
    }
}
