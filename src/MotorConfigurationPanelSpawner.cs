/*
 * Decides whether the motor configuration panel appears: only when a Motor is the sole selection
 * and no target-pose edit is in progress. Selection changes are forwarded to the existing panel
 * clone. After a hint ends in Configure mode, visibility is re-evaluated for the current
 * selection.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class MotorConfigurationPanelSpawner : BottomConfigurationPanelSpawner
{
    /// <summary>
    /// Set from the start to the end of a target-pose edit; while it is set the panel is not shown.
    /// </summary>
    private bool locked;
    protected override bool ShouldBeShown()
    {
        if(locked)
        {
            return false;
        }
        var singleSelection = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        return singleSelection != null && singleSelection is Motor;
    }


    protected override void UpdateCloneWithNewSelection(Part selectedItem)
    {
        (clone as MotorConfigurationPanel).UpdateSelectedMotor();
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_BeginSetTargetPose)
        {
            locked = true;
        }
        else if(baseEvent is UIEvent_EndSetTargetPose)
        {
            locked = false;
        }
        else if(baseEvent is UIEvent_EndHint && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
        {
            UpdateVisibility(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() as Part);
        }


    }
}
