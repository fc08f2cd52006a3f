/*
 * Sets up and tears down a solo model editing mode. Activation clears the selection, hides all
 * parts, remembers the active tool and switches to the view tool, locks undo registration and
 * starts listening for selection changes. Deactivation reverses these steps and restores the
 * remembered tool, so the two calls are meant to come in pairs. While the mode is active,
 * selection changes drive the tab inspector and pivot change events resync the soloed model.
 */
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;

public class UIEventsDispatcher_ModelSolo : UIEventsDispatcher
{
    /// <summary>
    /// Holds the tool that was active before the mode began, restored on deactivation.
    /// </summary>
    ToolsManager.Tool cachedTool;

    public override void SetThisDispatcherActive()
    {
        StudioSelectionManager.Instance.PartSelectionSet.ClearSelection();
        PartDepot.Instance.HideAllParts();
        cachedTool = ToolsManager.Instance.activeTool;

        ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.View);

        // Undo registration stays locked while the mode is active and is unlocked on exit.
        StudioUndo.Instance.SetRegistrationLock(true);
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
        base.SetThisDispatcherActive();
    }

    public override void SetThisDispatcherInactive()
    {
        PartDepot.Instance.UnhideAllParts();

        ToolsManager.Instance.SetActiveTool(cachedTool);

        StudioUndo.Instance.SetRegistrationLock(false);
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
        base.SetThisDispatcherInactive();
    }

    protected void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        List<Part> selectedParts = SelectionUtil.CurrentSelectionToParts();

        // Reconstructs the count before this change: with 2 items selected now after 1 was added
        // and 0 removed, there was 1 before.
        int beforeSelectionCount = selectedItems.Count - newlySelected.Count + unselected.Count;
        // Leaving a single-part selection for any other count ends the inspector.
        if (beforeSelectionCount == 1 && selectedParts.Count != 1)
        {
            EventsManager.Instance.SendEvent(new UIEvent_EndTabInspector());
        }

        if (selectedParts.Count == 1)
        {
            // Reaching one part from any other count shows the inspector; staying at one, such as
            // swapping one selected part for another, refreshes it.
            if (beforeSelectionCount != 1)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ShowTabInspector());
            }
            else
            {
                EventsManager.Instance.SendEvent(new UIEvent_RefreshTabInspector());
            }
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        UIEvent_ModelPivotChanged eventModelPivotChanged = baseEvent as UIEvent_ModelPivotChanged;
        if (eventModelPivotChanged != null)
        {
            // Resyncs the soloed model's position, rotation and pivot offset using the changed
            // part and that part's parent from the depot.
            CustomModelManager.Instance.SyncronizePositionRotationAndPivotOffset(CustomModelManager.Instance.soloedModel,
                eventModelPivotChanged.part, PartDepot.Instance.GetPartParent(eventModelPivotChanged.part), true);
        }
    }
}
