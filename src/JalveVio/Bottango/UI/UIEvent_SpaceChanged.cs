/*
 * Event carrying a ToolsManager.Space value, fixed at construction through a get-only property.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_SpaceChanged : BaseEvent
    {
        public ToolsManager.Space activeSpace { get; }

        public UIEvent_SpaceChanged(ToolsManager.Space activeSpace)
        {
            this.activeSpace = activeSpace;
        }
    }
}
