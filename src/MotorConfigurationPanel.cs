/*
 * Shows a configuration panel where the user edits the min, max and home signals of the single
 * selected motor, using three gizmos from a stepper set or a non-stepper set. Configure caches
 * layout sizes and calls UpdateSelectedMotor, which resets the gizmos, sets the title and selects
 * Home. SetGizmoActive swaps the active gizmo and jogs the motor to that state's normalized
 * movement. Update places a marker and a signal label each frame, using a narrower bar when an
 * EffectorRangeOffsetPostProcessor follows a leader. Invert swaps min and max as one undoable
 * command.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class MotorConfigurationPanel : BaseMenu
{
    [SerializeField] protected TextMeshProUGUI titleText;
    [SerializeField] protected GameObject motorParent;
    [SerializeField] protected MotorConfigurationGizmo motorMinGizmo;
    [SerializeField] protected MotorConfigurationGizmo motorMaxGizmo;
    [SerializeField] protected MotorConfigurationGizmo motorHomeGizmo;
    [SerializeField] protected GameObject stepperParent;
    [SerializeField] protected MotorConfigurationGizmo stepperMinGizmo;
    [SerializeField] protected MotorConfigurationGizmo stepperMaxGizmo;
    [SerializeField] protected MotorConfigurationGizmo stepperHomeGizmo;

    /// <summary>
    /// Track spanning the full signal range; its width, cached in Configure, maps a movement of
    /// 0..1 to marker x positions.
    /// </summary>
    [SerializeField] protected RectTransform currentSignalRange;
    [SerializeField] protected RectTransform currentSignalMarker;
    [SerializeField] protected TextMeshProUGUI currentSignalText;

    /// <summary>
    /// Bar shown only while the motor follows a leader through an EffectorRangeOffsetPostProcessor;
    /// its width and offset show which slice of the follower's full range is reachable.
    /// </summary>
    [SerializeField] protected RectTransform postProcessinternalRange;


    [SerializeField] private Color studioColor;
    [SerializeField] private Color boltColor;

    [SerializeField] private Image bgImage;
    [SerializeField] private GameObject disabledOverlay;
    /// <summary>
    /// Its interactable flag gates editing: off for Bolt projects and for a live, connected stepper
    /// that is not yet synchronized.
    /// </summary>
    [SerializeField] private CanvasGroup inputBlock;

    protected Motor motor;
    private float signalRangeWidth;
    private float postProcessInternalRangeSize;

    /// <summary>
    /// Half the marker width, used to inset the marker inside the post-processed bar.
    /// </summary>
    private float postProcessMovementIndicatorSizeOffset;
    

    /// <summary>
    /// Selects which of the three gizmos is active and which normalized movement DriveToStateValue
    /// jogs to.
    /// </summary>
    public enum GizmoState
    {
        Min,
        Home,
        Max
    }
    /// <summary>
    /// Starts as Min, the enum's zero value, until SetGizmoActive first runs.
    /// </summary>
    private GizmoState currentGizmoState;

    public override void Configure()
    {
        // Bolt projects get a disabled, non-interactive panel; studio projects allow editing.
        bgImage.color = ProjectDefaults.Instance.BoltProject ? boltColor : studioColor;
        inputBlock.interactable = ProjectDefaults.Instance.StudioProject;
        disabledOverlay.SetActive(ProjectDefaults.Instance.BoltProject);

        // Cached once here; Update uses this width instead of reading the layout every frame.
        signalRangeWidth = currentSignalRange.sizeDelta.x;
        postProcessMovementIndicatorSizeOffset = currentSignalMarker.rect.width / 2.0f;
        UpdateSelectedMotor();
    }

    public void UpdateSelectedMotor()
    {
        // Only a sole selected Motor is accepted; otherwise an error is logged and the motor field
        // keeps its previous value.
        var singleSelection = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        if (singleSelection != null && singleSelection is Motor)
        {
            motor = singleSelection as Motor;
        }
        else
        {
            Debug.LogError("Motor config panel shown when Motor not selected");
        }

        // Both gizmo sets are cleared, because only the set matching the motor type is configured
        // below.
        motorMinGizmo.Clear();
        motorMaxGizmo.Clear();
        motorHomeGizmo.Clear();
        stepperMinGizmo.Clear();
        stepperMaxGizmo.Clear();
        stepperHomeGizmo.Clear();

        // Re-enables editing for studio projects; the stepper check below may disable it again.
        if(ProjectDefaults.Instance.StudioProject)
        {
            inputBlock.interactable = true;
            disabledOverlay.SetActive(false);
        }
        if(motor is Stepper)
        {
            motorParent.SetActive(false);
            stepperParent.SetActive(true);

            stepperMinGizmo.Configure(motor, this);
            stepperMaxGizmo.Configure(motor, this);
            stepperHomeGizmo.Configure(motor, this);

            titleText.text = "Stepper Steps Configuration";

            // A stepper that is live on a connected controller but not synchronized gets its input
            // blocked and the overlay shown.
            if (motor.LiveAndFullyConnected()
                && !motor.synchronized)
            {
                inputBlock.interactable = false;
                disabledOverlay.SetActive(true);
            }
        }
        else
        {
            motorParent.SetActive(true);
            stepperParent.SetActive(false);

            motorMinGizmo.Configure(motor, this);
            motorMaxGizmo.Configure(motor, this);
            motorHomeGizmo.Configure(motor, this);

            if (motor is Servo)
            {
                titleText.text = "Servo PWM Configuration";
            }
            else if (motor is Dynamixel)
            {
                titleText.text = "DYNAMIXEL Goal Position Range Configuration";
            }
            else
            {
                titleText.text = "Custom Motor Signal Configuration";
            }
            
        }

        // Every new selection ends on the Home gizmo, which also jogs the motor to home.
        SetGizmoActive(GizmoState.Home);
    }

    /// <summary>
    /// Looks up the gizmo set from the current motor type, deactivates the previous state's gizmo,
    /// activates the new one and then drives the motor to the new state.
    /// </summary>
    public void SetGizmoActive(GizmoState state)
    {
        MotorConfigurationGizmo minGizmo = null;
        MotorConfigurationGizmo maxGizmo = null;
        MotorConfigurationGizmo homeGizmo = null;

        if (motor is Stepper)
        {
            minGizmo = stepperMinGizmo;
            maxGizmo = stepperMaxGizmo;
            homeGizmo = stepperHomeGizmo;
        }
        else
        {
            minGizmo = motorMinGizmo;
            maxGizmo = motorMaxGizmo;
            homeGizmo = motorHomeGizmo;
        }

        // currentGizmoState still holds the previous state here; it is updated only after both
        // switches.
        switch (currentGizmoState)
        {
            case GizmoState.Home:
                homeGizmo.SetInactive();
                break;
            case GizmoState.Min:
                minGizmo.SetInactive();
                break;
            case GizmoState.Max:
                maxGizmo.SetInactive();
                break;
        }

        switch (state)
        {
            case GizmoState.Home:
                homeGizmo.SetActive();
                break;
            case GizmoState.Min:
                minGizmo.SetActive();
                break;
            case GizmoState.Max:
                maxGizmo.SetActive();
                break;
        }

        currentGizmoState = state;

        DriveToStateValue(state);
    }

    /// <summary>
    /// Jogs the motor with a curved, non-instant move to a normalized movement: 0 for Min, 1 for
    /// Max, and for Home the fraction of the home signal between min and max.
    /// </summary>
    public void DriveToStateValue(GizmoState state)
    {
        if (state == GizmoState.Min)
        {
            motor.GetMinSignal();
        }
        else if (state == GizmoState.Max)
        {
            motor.GetMaxSignal();
        }
        else
        {
            motor.GetHomeSignal();
        }

        float targetMovement = 0; ;

        if (state == GizmoState.Max)
        {
            targetMovement = 1.0f;
        }
        else if (state == GizmoState.Home)
        {
            // With min 1000, max 2000 and home 1500 this gives 0.5; an inverted range of min 2000
            // and max 1000 with home 1750 gives 0.25. InverseLerp clamps to 0..1 and returns 0
            // when min equals max.
            targetMovement = Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal());
        }

        var targetsList = new List<IAnimatableDriverTarget> {

                new MovementDriverTarget(
                    motor.GetAnimatableDriver(),
                    targetMovement)
                };
        Jogger.JogParams jogParms = new Jogger.JogParams(targetsList);

        jogParms.curved = true;
        // Set so the jog is not skipped when the driver already sits at the target movement.
        jogParms.forceIfAlreadyAtTarget = true;
        jogParms.instant = false;

        Jogger.SendJog(jogParms);
    }

    /// <summary>
    /// Runs each frame to place the marker and the signal label from the motor's current target,
    /// with one layout for a follower of an EffectorRangeOffsetPostProcessor and one for a plain
    /// motor.
    /// </summary>
    public void Update()
    {
        if (motor.postProcessorAsFollower != null && motor.postProcessorAsFollower is EffectorRangeOffsetPostProcessor)
        {
            if (!postProcessinternalRange.gameObject.activeSelf)
            {
                postProcessinternalRange.gameObject.SetActive(true);
            }
            var signalSize = motor.GetSignalSizeDelta();
            var followerRange = (motor.postProcessorAsFollower as EffectorRangeOffsetPostProcessor).GetFullPostProcessedRangeOfFollowerSignal();
            var totalProcessSize = (float)followerRange.y - followerRange.x;
            // Share of the follower's full post-processed range that the motor's own signal span
            // covers; a span of 500 in a full range of 0..2000 gives 0.25, so the bar is a quarter
            // of the track width.
            float processedRangePercent = signalSize / totalProcessSize;
            postProcessInternalRangeSize = signalRangeWidth * processedRangePercent;


            var sizeDelta = postProcessinternalRange.sizeDelta;
            sizeDelta.x = postProcessInternalRangeSize;
            postProcessinternalRange.sizeDelta = sizeDelta;

            // Track width left for the bar to slide in.
            var freeRangeWidth = signalRangeWidth - postProcessInternalRangeSize;

            //move  based off estimate of process
            var leaderMovement = (motor.postProcessorAsFollower.Leader.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement;
            var leaderHomeMovement = (motor.postProcessorAsFollower.Leader.GetAnimatableDriver().GetHomeTarget() as MovementDriverTarget).targetMovement;

            // Inverted post-processing mirrors the leader movement, so the bar slides from the
            // other end.
            if ((motor.postProcessorAsFollower as EffectorRangeOffsetPostProcessor).inverted)
            {
                leaderMovement = 1.0f - leaderMovement;
            }

            var anchoredPos = postProcessinternalRange.anchoredPosition;

            // Leader movement sets the bar's offset across the free width; with a 400 wide track,
            // a 100 wide bar and leader movement 0.5, the offset is 150.
            anchoredPos.x = leaderMovement * freeRangeWidth;

            postProcessinternalRange.anchoredPosition = anchoredPos;

            var followerMovement = (motor.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement;
            // Marker x runs from half the marker width to the bar width minus that half.
            Vector2 normalizedSignalOffsetRange = new Vector2(postProcessMovementIndicatorSizeOffset, postProcessInternalRangeSize - postProcessMovementIndicatorSizeOffset);


            var markerAnchoredPos = currentSignalMarker.anchoredPosition;
            // Follower movement is placed inside the inset bar span, then shifted by the bar's
            // offset into track coordinates.
            markerAnchoredPos.x = Mathf.Lerp(normalizedSignalOffsetRange.x, normalizedSignalOffsetRange.y, followerMovement) + postProcessinternalRange.anchoredPosition.x;
            currentSignalMarker.anchoredPosition = markerAnchoredPos;


            // The label uses the post-processor's processed target, not the raw follower target,
            // mapped onto the full follower range.
            var processedTarget = (motor.postProcessorAsFollower as EffectorRangeOffsetPostProcessor).GetProcessedTargetForLeaderTarget(
                motor.GetAnimatableDriver().GetCurrentTarget(),
                motor.postProcessorAsFollower.Leader.GetAnimatableDriver().GetCurrentTarget());

            Vector2Int followerSignalRange = (motor.postProcessorAsFollower as EffectorRangeOffsetPostProcessor).GetFullPostProcessedRangeOfFollowerSignal();

            var moveTargetPercent = (processedTarget as MovementDriverTarget).targetMovement;
            // A range of 0..2000 with processed movement 0.3 gives 600.
            var signalValue = Mathf.RoundToInt(Mathf.Lerp(followerSignalRange.x, followerSignalRange.y, moveTargetPercent));
            currentSignalText.text = signalValue.ToString() + " " +  motor.GetSignalDescription();

        }
        else
        {

            if (postProcessinternalRange.gameObject.activeSelf)
            {
                postProcessinternalRange.gameObject.SetActive(false);
            }

            // Without post-processing, movement maps straight onto the track, and the label
            // interpolates between the motor's min and max signals.
            if (motor != null)
            {
                // Targets that are not MovementDriverTarget leave the marker and the label
                // unchanged.
                if (motor.GetAnimatableDriver().GetCurrentTarget() is MovementDriverTarget)
                {
                    var moveValue = (motor.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement;
                    var Xpos = moveValue * signalRangeWidth;
                    currentSignalMarker.anchoredPosition = new Vector2(Xpos, currentSignalMarker.anchoredPosition.y);

                    // Min 1000, max 2000 and movement 0.25 give 1250; Lerp clamps the movement to
                    // 0..1.
                    var signalValue = Mathf.RoundToInt(Mathf.Lerp((float)motor.GetMinSignal(), (float)motor.GetMaxSignal(), moveValue));
                    if (motor is Stepper)
                    {
                        // Stepper signals are signed step counts: -200 shows as 200 CCW Steps, 200
                        // as 200 CW Steps.
                        if (signalValue == 0)
                        {
                            currentSignalText.text = "0 Steps";
                        }
                        else if (signalValue < 0)
                        {
                            currentSignalText.text = (signalValue * -1).ToString() + " CCW Steps";
                        }
                        else
                        {
                            currentSignalText.text = signalValue.ToString() + " CW Steps";
                        }
                    }
                    else
                    {
                        currentSignalText.text = signalValue.ToString() + " " + motor.GetSignalDescription();
                    }

                    
                }
            }

        }
    }

    /// <summary>
    /// Swaps the min and max signals as one undoable command; non-steppers also keep home at its
    /// old signal.
    /// </summary>
    public void Invert()
    {

        // Constructed before the changes and captured after them, then registered with undo as a
        // single step.
        MotorSignalsChangedCommandState cs = new MotorSignalsChangedCommandState(motor);

        int lastMinPWM = motor.GetMinSignal();
        int lastMaxPWM = motor.GetMaxSignal();
        int lastHomePWM = motor.GetHomeSignal();

        // Blocks hardware refreshes during the intermediate set calls, so only one refresh goes
        // out after the three calls.
        motor.blockRefreshHardwareConfiguration = true;

        //doing all this to make sure that no demands that min < max AND home is between max and min
        //have to do all three because need the max to be max so home cant go past... but then min needs to be below old max
        motor.SetMinSignal(lastMaxPWM + 1); //increment one higher than max
        // With min 1000 and max 2000, min first becomes 2001, then max becomes 1000, then min
        // becomes 2000, leaving min 2000 and max 1000.
        motor.SetMaxSignal(lastMinPWM);     //update max to old min
        motor.SetMinSignal(lastMaxPWM);     //update min to old max

        if (motor is not Stepper)
        {
            motor.SetHomeSignal(lastHomePWM);   //reset to old home
        }
        else
        {
            // Steppers skip restoring home; their min and max gizmos are told about the inversion
            // instead.
            stepperMinGizmo.HandleInverted();
            stepperMaxGizmo.HandleInverted();
        }

        motor.blockRefreshHardwareConfiguration = false;

        motor.RefreshSerialHardwareConfiguration();

        cs.Capture();
        StudioUndo.Instance.RegisterCommandState(cs);
    }

    /// <summary>
    /// Re-locks the panel when a stepper turns live and connected while unsynchronized. After an
    /// undo stack change involving motor signals that is not an add, it re-drives to home if Home
    /// is the active gizmo.
    /// </summary>
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_EffectorLiveChanged
            || baseEvent is UIEvent_ControllerStatusChanged
            || baseEvent is UIEvent_MasterLiveStateChanged)
        {
            if (motor is Stepper && motor.LiveAndFullyConnected() && !motor.synchronized) //disengage this panel
            {
                inputBlock.interactable = false;
                disabledOverlay.SetActive(true);
                // Returning to Home also jogs the motor back to its home signal.
                SetGizmoActive(GizmoState.Home);
            }
        }
        else if (baseEvent is UIEvent_UndoStackChanged undoEvent)
        {
            // A signal change from the undo stack can move home relative to min and max, so the
            // motor is jogged to the restored home.
            if (StudioUndo.CommandStateIsOrContainsType<MotorSignalsChangedCommandState>(undoEvent.commandState)
                && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added
                && currentGizmoState == GizmoState.Home)
            {
                DriveToStateValue(GizmoState.Home);
            }
        }



    }
}
