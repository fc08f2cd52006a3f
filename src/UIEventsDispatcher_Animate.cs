using JalveVio.Bottango.UI;
using System.Collections.Generic;
using JalveVio.Core.Events;

/// <summary>
/// Dispatcher for animating. It shows the colour panel while the selection is made only of
/// colourable parts, and hides it otherwise; while a control map is edited it sends nothing.
/// </summary>
public class UIEventsDispatcher_Animate : UIEventsDispatcher
{
    private bool editingControlMap = false;

    public override void SetThisDispatcherActive()
    {
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
        SendColorPanelVisibility(StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection);
        base.SetThisDispatcherActive();
    }

    public override void SetThisDispatcherInactive()
    {
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
        // Only the active dispatcher hears the editing end, so a mode left mid-edit ends the span.
        editingControlMap = false;
        base.SetThisDispatcherInactive();
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ControlMapEditingBegan)
        {
            editingControlMap = true;
        }
        else if (baseEvent is UIEvent_ControlMapEditingEnded)
        {
            editingControlMap = false;
        }
    }

    protected void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        if (!editingControlMap)
        {
            SendColorPanelVisibility(selectedItems);
        }
    }

    /// <summary>
    /// The same rule the control scheme panel applies on entering the mode: the colour panel is
    /// shown when something is selected and every selected part is colourable.
    /// </summary>
    private void SendColorPanelVisibility(List<ISelectable> selectedItems)
    {
        bool allColorable = selectedItems.Count > 0;
        foreach (ISelectable selectable in selectedItems)
        {
            if (!(selectable is IColorableAnimatable))
            {
                allColorable = false;
            }
        }
        EventsManager.Instance.SendEvent(new UIEvent_AnimationColorPanelVisibilityChanged(allColorable));
    }
}
