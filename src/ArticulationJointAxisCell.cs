/*
 * Lets a menu cell show and edit one articulation joint's axis through a dropdown: Configure binds
 * the joint, SetAxis applies and records a pick, and HandleEvent refreshes the dropdown on axis or
 * undo-stack events.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class ArticulationJointAxisCell : BaseMenu
{
    public TMP_Dropdown axisDropdown;
    public ArticulationJoint joint;

    protected override void Awake()
    {
        base.Awake();

        EventsManager.Instance.RegisterResponder(this);
    }

    public void SetAxis(int dropDownIndex)
    {
        // The state is built before the axis changes so it holds the old value; newAxis is filled
        // in after, so the undo entry has both ends.
        JointAxisChangedCommandState beforeState = new JointAxisChangedCommandState(joint);

        // The dropdown index is cast straight to AxisType, so option order must match the enum's
        // values.
        joint.axis = (ArticulationJoint.AxisType)dropDownIndex;
        EventsManager.Instance.SendEvent(new UIEvent_ArticulationJointAxisChanged(joint));

        beforeState.newAxis = joint.axis;

        StudioUndo.Instance.RegisterCommandState(beforeState);

        UpdateAxis();
	}

    public void Configure(ArticulationJoint joint)
    {
        this.joint = joint;
        UpdateAxis();
    }

    private void UpdateAxis()
    {
        // Sets the shown option without invoking the dropdown's change listeners.
        axisDropdown.SetValueWithoutNotify((int)joint.axis);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_ArticulationJointAxisChanged jointEvent)
        {
            if (jointEvent.joint == joint)
            {
                UpdateAxis();
            }
        }
        else if (baseEvent is UIEvent_UndoStackChanged undoEvent)
        {
            // Refreshes for any stack change except Added that involves a
            // JointAxisChangedCommandState, directly or nested.
            if (StudioUndo.CommandStateIsOrContainsType<JointAxisChangedCommandState>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                UpdateAxis();
            }
        }
    }

    public void HandlePreview()
    {
        EventsManager.Instance.SendEvent(new UIEvent_PreviewArticulationJointAxis(joint));
    }
}
