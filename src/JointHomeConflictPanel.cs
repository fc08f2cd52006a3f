/*
 * Shows a home-position conflict between the selected articulation joint and its linked motor, and
 * lets the user pick which home wins or rebalance the two. UpdateSelectedJoint reads the single
 * selected item. When its motor link reports a conflict, it fills a two-entry dropdown with the
 * joint home and the motor home, each as a normalized 0..1 value. Index 0 maps to
 * UsePrimaryJointHome and index 1 to UseMotorHome, both when the dropdown is filled and when
 * SetResolutionStrategy writes the choice back. Update pins the panel's left edge to the hierarchy
 * panel's width once SetHierarchyPanel has been called.
 */
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using TMPro;
using System.Collections.Generic;
using JalveVio.Bottango;

public class JointHomeConflictPanel : BaseMenu
{
    /// <summary>
    /// This stays null until SetHierarchyPanel runs, and Update does nothing until then.
    /// </summary>
    private RectTransform hierarchyPanelTransform = null;
    UIPanelResizer hierarchyPanelResizer = null;

    [SerializeField]
    private TMP_Dropdown conflictResDropdown;

    /// <summary>
    /// Holds the last joint found by UpdateSelectedJoint. A later selection that is not a joint
    /// leaves it unchanged.
    /// </summary>
    ArticulationJoint joint;

    public void SetHierarchyPanel(RectTransform hierarchyPanelTransform)
    {
        this.hierarchyPanelTransform = hierarchyPanelTransform;
        hierarchyPanelResizer = hierarchyPanelTransform.GetComponentInChildren<UIPanelResizer>();
    }

    public override void Configure()
    {
        UpdateSelectedJoint();
        base.Configure();
    }

    public virtual void UpdateSelectedJoint()
    {
        ISelectable selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        if(selectedItem != null && selectedItem is ArticulationJoint joint)
        {
            this.joint = joint;
            if(joint.motorLink != null && joint.motorLink.HasHomeConflict())
            {
                // InverseLerp shows where a zero offset sits inside the joint's range, clamped to
                // 0..1. For example, a min of -30 and a max of 90 gives 30/120 = 0.25, displayed
                // as "0.25".
                var jointHomeCaption = "<sprite name=\"knob\" color=#000000> " + Mathf.InverseLerp(joint.offsetMin, joint.offsetMax, 0).ToString("f2");
                // The motor's home signal is normalized between its min and max signals. For
                // example, 1000..2000 with a home of 1500 gives "0.50".
                var motorHomeCaption = "<sprite name=\"knob\" color=#000000> " + Mathf.InverseLerp(joint.motorLink.motor.GetMinSignal(), joint.motorLink.motor.GetMaxSignal(), joint.motorLink.motor.GetHomeSignal()).ToString("f2");

                List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>()
                { 
                    new TMP_Dropdown.OptionData("Use Joint's Home " + jointHomeCaption),
                    new TMP_Dropdown.OptionData ("Use Motor's Home " + motorHomeCaption)
                };

                conflictResDropdown.ClearOptions();
                conflictResDropdown.options = list;
                // SetValueWithoutNotify shows the stored strategy without raising the dropdown's
                // onValueChanged callback.
                conflictResDropdown.SetValueWithoutNotify(joint.motorLink.conflictResolutionStrategy == MotorJointLink.ConflictResolutionStrategy.UsePrimaryJointHome ? 0 : 1);
            }
        }
    }

    private void Update()
    {
        if (hierarchyPanelTransform == null)
        {
            return;
        }

        // Measures how far the hierarchy panel has been widened past its minimum. For example, a
        // width of 400 and a minimum of 300 move this panel's left offset to 100.
        var distFromEdge = hierarchyPanelTransform.sizeDelta.x - hierarchyPanelResizer.minSize;
        (this.transform as RectTransform).offsetMin = new Vector2(distFromEdge, (this.transform as RectTransform).offsetMin.y);
    }

    public void SetResolutionStrategy(int dropdownValue)
    {
        // Any dropdown value other than 0 selects UseMotorHome.
        joint.motorLink.conflictResolutionStrategy = dropdownValue == 0 ? MotorJointLink.ConflictResolutionStrategy.UsePrimaryJointHome : MotorJointLink.ConflictResolutionStrategy.UseMotorHome;
        EventsManager.Instance.SendEvent(new UIEvent_MotorLinkConflictResolutionStrategyChanged(joint.motorLink));
        // The undo state is registered after the change and records the new strategy.
        StudioUndo.Instance.RegisterCommandState(new JointConflictResoltionChanged(joint, joint.motorLink.conflictResolutionStrategy));
    }

    public void ResolveConflict()
    {
        // After rebalancing, the offsets-changed event also reaches this panel's own HandleEvent,
        // which rebuilds the dropdown captions.
        joint.motorLink.Reballance();
        EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(joint));
    }


    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_JointOffsetsChanged jointOffsetsChanged)
        {
            UpdateSelectedJoint();
        }
        else if (baseEvent is UIEvent_MotorLinkConflictResolutionStrategyChanged resolutionChanged)
        {
            // The panel reacts only to links that belong to its own joint, and it skips the set
            // when the dropdown already matches.
            if (resolutionChanged.jointLink.articulationJoint == joint)
            {
                var targetValue = joint.motorLink.conflictResolutionStrategy == MotorJointLink.ConflictResolutionStrategy.UsePrimaryJointHome ? 0 : 1;
                if(conflictResDropdown.value != targetValue)
                {
                    conflictResDropdown.SetValueWithoutNotify(targetValue);
                }
            }
        }
    }
}
