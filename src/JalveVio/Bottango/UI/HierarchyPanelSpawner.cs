/*
 * Hides the spawned hierarchy panel while a control map is being edited; when editing ends, it
 * shows the panel again, reconfigures it and rebuilds its rows from all parts.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
    public class HierarchyPanelSpawner : BaseMenuSpawner
    {
        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            switch (baseEvent)
            {
                case UIEvent_ControlMapEditingBegan typedEvent:
                    Hide(true);
                    return;

                case UIEvent_ControlMapEditingEnded typedEvent:
                    Show(true);
                    (clone as HierarchyPanel).Configure();
                    (clone as HierarchyPanel).RebuildForAllParts();
                    break;
            }
        }
    }
}
