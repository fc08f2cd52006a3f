/*
 * Lets the user make a motor follow a leader motor through a range-offset post-processor, and
 * choose that leader. Configure stores the motor, then UpdateConfigState syncs the dropdown and
 * the offset sub-cell to the motor's postProcessorAsFollower, and DrawMotorState shows or hides
 * the leader-selection block. Dropdown index 0 means no constraint and index 1 means a range
 * offset. Choosing 0 detaches any existing post-processor from its leader and follower and records
 * an undo state. HandleMotorSelect offers the eligible motors for selection and shows a hint. Its
 * callback builds the new post-processor, links it on both parts and registers an undo state.
 */
using System;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class MotorPostProcessorCell : BaseMenu
{
    [SerializeField] GameObject selectMotorGroupParent;
    [SerializeField] TextMeshProUGUI motorNameText;

    [SerializeField] GameObject noMotorGroupParent;
    [SerializeField] GameObject hasMotorGroupParent;

    [SerializeField] TMP_Dropdown constraintTypeDropdown;
    [SerializeField] MotorPostProcessorCell_OffsetRange rangeOffsetCell;
    [SerializeField] GameObject rangeOffsetExplination;

    /// <summary>
    /// The motor being edited, set by Configure and read by the handlers, so Configure must run
    /// before any of them.
    /// </summary>
    Motor motor;

    /// <summary>
    /// Configures the Menu prior to showing it.
    /// </summary>
    public void Configure(Motor motor)
    {
        base.Configure();
        this.motor = motor;
        // The dropdown is reset to 0 without firing its change callback, so a motor with no
        // constraint starts at index 0. When a post-processor exists, UpdateConfigState chooses
        // the index instead.
        if(motor.postProcessorAsFollower == null)
        {
            constraintTypeDropdown.SetValueWithoutNotify(0);
        }
        // UpdateConfigState runs first because it may set the dropdown value that DrawMotorState
        // then reads.
        UpdateConfigState();
        DrawMotorState();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Deregistration is skipped when EventsManager.Instance is null.
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    private void DrawMotorState()
    {
        // Index 0 hides the whole leader-selection block. Any other index shows it with either the
        // leader's name or the empty state.
        if (constraintTypeDropdown.value == 0)
        {
            selectMotorGroupParent.SetActive(false);
        }
        else
        {
            // The name panel appears only when a post-processor exists and its leader is a Motor.
            // Every other case shows the no-leader panel.
            selectMotorGroupParent.SetActive(true);

            //Draw Name
            if(motor.postProcessorAsFollower != null && (motor.postProcessorAsFollower.Leader as EffectorPart) is Motor)
            {
                motorNameText.text = (motor.postProcessorAsFollower.Leader as Motor).Name;
                hasMotorGroupParent.SetActive(true);
                noMotorGroupParent.SetActive(false);
            }
            else
            {
                hasMotorGroupParent.SetActive(false);
                noMotorGroupParent.SetActive(true);
            }
        }
    }

    private void UpdateConfigState()
    {
        // With no post-processor the offset sub-cell is hidden. The explanation is shown at index
        // 1 even before a leader is chosen. Index 0 hides it, and any other index leaves it as it
        // was.
        if (motor.postProcessorAsFollower == null)
        {
            rangeOffsetCell.gameObject.SetActive(false);
            //nothing
            if (constraintTypeDropdown.value == 0)
            {
                rangeOffsetExplination.SetActive(false);
            }
            else if (constraintTypeDropdown.value == 1)
            {
                rangeOffsetExplination.SetActive(true);
            }
        }
        else
        {
            // An existing range-offset post-processor sets the dropdown to 1 without notifying.
            // This keeps the menu in step when the motor's state changes outside this cell.
            if (motor.postProcessorAsFollower is EffectorRangeOffsetPostProcessor)
            {
                constraintTypeDropdown.SetValueWithoutNotify(1);
            }

            // The sub-cell is configured only when the leader is a Motor and the post-processor is
            // a range offset. A Motor leader with another post-processor type leaves both objects
            // as they were.
            if ((motor.postProcessorAsFollower.Leader as EffectorPart) is Motor)
            {
                if (motor.postProcessorAsFollower is EffectorRangeOffsetPostProcessor)
                {
                    rangeOffsetExplination.SetActive(true);
                    rangeOffsetCell.gameObject.SetActive(true);
                    rangeOffsetCell.Configure(motor);
                }
            }
            else
            {
                // A leader that is not a Motor hides both the explanation and the sub-cell.
                rangeOffsetExplination.SetActive(false);
                rangeOffsetCell.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Index 0 tears down the current constraint. Index 1 only refreshes the view, since the
    /// post-processor is created later, when a leader is picked in HandleMotorSelect.
    /// </summary>
    public void HandleConstrainDropdownChanged(int val)
    {
        if (val == 0)
        {
            if(motor.postProcessorAsFollower != null)
            {
                // The local copy feeds the undo state, which records the post-processor together
                // with its leader and follower.
                var removedPostProcessor = motor.postProcessorAsFollower;
                (removedPostProcessor.Leader as EffectorPart).RemovePostProcessorAsLeader(motor.postProcessorAsFollower);
                (removedPostProcessor.Follower as EffectorPart).RemovePostProcessorAsFollower(motor.postProcessorAsFollower);

                PostProcessorRemovedCommandState commandState = new PostProcessorRemovedCommandState(removedPostProcessor, removedPostProcessor.Leader, removedPostProcessor.Follower);
                // The whole removal is recorded as a single undo state.
                StudioUndo.Instance.RegisterCommandState(commandState);
            }
        }
        UpdateConfigState();
        DrawMotorState();
    }

    public void HandleToggleOffsetRangeInvert(bool on)
    {
        // This assumes the motor's post-processor is a range offset. After the inversion flag is
        // set, a jog is sent with the home target of the motor's animatable driver.
        var offsetPostProcessor = motor.postProcessorAsFollower as EffectorRangeOffsetPostProcessor;
        offsetPostProcessor.inverted = on;

        Debug.LogWarning("Todo: Command State");
        Jogger.SendJog(new List<IAnimatableDriverTarget>() { motor.GetAnimatableDriver().GetHomeTarget() });
    }

    public void HandleMotorSelect()
    {
        // Candidates exclude this motor, any motor that already follows another, and the current
        // leader. So a chosen leader is never itself a follower and never the leader already in
        // use.
        List<ISelectable> validSelectables = new List<ISelectable>();

        foreach (var part in PartDepot.Instance.GetParts<Motor>())
        {
            if (part == motor)
                continue;

            if (part.postProcessorAsFollower != null)
                continue;

            if (motor.postProcessorAsFollower != null && motor.postProcessorAsFollower.Leader == part)
                continue;

            validSelectables.Add(part);
        }

        Action<ISelectable> OnSelected = (selectable) =>
        {
            // Anything other than a Motor is ignored, and the hint is left showing.
            Motor selectedMotor = selectable as Motor;
            if (selectedMotor == null)
                return;

            IMovementPostProcessor removedPostProcessor = null;

            // An existing constraint is unlinked from both parts first and kept for the undo
            // state.
            if (motor.postProcessorAsFollower != null)
            {
                removedPostProcessor = motor.postProcessorAsFollower;

                (motor.postProcessorAsFollower.Leader as EffectorPart).RemovePostProcessorAsLeader(motor.postProcessorAsFollower);
                (motor.postProcessorAsFollower.Follower as EffectorPart).RemovePostProcessorAsFollower(motor.postProcessorAsFollower);
            }

            EventsManager.Instance.SendEvent(new UIEvent_EndHint());

            //add it
            if (constraintTypeDropdown.value == 1)
            {
                // Only index 1 builds a new range-offset post-processor from this motor and the
                // selected motor.
                motor.postProcessorAsFollower = new EffectorRangeOffsetPostProcessor(motor, selectedMotor);
            }

            (motor.postProcessorAsFollower.Follower as EffectorPart).SetPostProcessorAsFollower(motor.postProcessorAsFollower);
            (motor.postProcessorAsFollower.Leader as EffectorPart).AddPostProcessorAsLeader(motor.postProcessorAsFollower);

            // The undo state records the new post-processor and the one it replaced. The replaced
            // one is null when there was none.
            PostProcessorAddedCommandState commandState = new PostProcessorAddedCommandState(motor.postProcessorAsFollower, removedPostProcessor);
            StudioUndo.Instance.RegisterCommandState(commandState);

            UpdateConfigState();
            DrawMotorState();

            // The created event is sent after the refresh and carries the post-processor cast to a
            // range offset.
            EventsManager.Instance.SendEvent(new UIEvent_MotorRangeOffsetCreated(motor.postProcessorAsFollower as EffectorRangeOffsetPostProcessor));
        };

        // The indication offers only the filtered motors, and OnSelected runs when one is picked.
        StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(validSelectables, OnSelected, false);

        // Passed to the hint alongside the Cancel label. It ends both the indication and the hint.
        Action OnCanceled = () =>
        {
            StudioSelectionManager.Instance.PartSelectionSet.CancelIndication(true);
            EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        };

        HintData hintData = new HintData(
            "Select a Leader Motor",
            "Select a leader motor for this motor to use in this dynamic constrain.",
            "Cancel",
            OnCanceled);

        EventsManager.Instance.SendEvent(new UIEvent_ShowHint(hintData));
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        // Undo-stack changes other than additions that involve a PostProcessorAddedCommandState
        // resync the menu. Additions are skipped, so registering a state in OnSelected does not
        // trigger a second refresh.
        if (baseEvent is UIEvent_UndoStackChanged undoStackEvent
             && undoStackEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added
             && StudioUndo.CommandStateIsOrContainsType<PostProcessorAddedCommandState>(undoStackEvent.commandState))
        {
            UpdateConfigState();
            DrawMotorState();
        }
    }
}
