/*
 * In-scene control panel for one event caster. Configure shows the group matching the caster's
 * type, sets its starting value and registers for events. Slider, on/off and trigger input jog the
 * caster's driver instantly. In Animate mode that jog is announced as keyframe-eligible, and an
 * existing keyframe is snapshotted for undo. Outside Animate mode, releasing a slider or on/off
 * control jogs back to the home value, though the slider skips this while a target pose is being
 * set. HandleEvent tracks that pose and locks input during control-map editing.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using static ArticulationJoint;

public class EventCasterViewPrefab : MonoBehaviour, IEventResponder
{
    public Canvas canvas;
    public GraphicRaycaster raycaster;
    
    public TransitionableObject selectionTween;

    public TransitionableObject onOffTween;
    public TransitionableObject triggerTransition;
    public Image colorImage;
    public GameObject curveGroup;
    public GameObject onOffGroup;
    public GameObject triggerGroup;
    public GameObject colorGroup;
    public Slider curveSlider;
    public JalveVioButton onOffButton;
    public JalveVioButton triggerButton;

    private EventCaster eventCaster;

    /// <summary>
    /// Undo snapshot of the movement keyframe at the selected frame, taken on the first slider
    /// change of a drag in Animate mode. Null means no snapshot yet, and OnSliderMouseUp clears it.
    /// </summary>
    private MovementKeyframeEditedCommandState movementKeyframeEditedCommandState = null;
    /// <summary>
    /// Set when a drag starts on a frame without a movement keyframe. Release then registers no
    /// keyframe undo, even if a keyframe created by the drag was snapshotted on a later slider
    /// change.
    /// </summary>
    private bool keyframeCreatedThisSlide = false;
    /// <summary>
    /// Non-null between UIEvent_BeginSetTargetPose and UIEvent_EndSetTargetPose. While set, slider
    /// drags record pose undo and skip the snap back home.
    /// </summary>
    private TargetPose targetPoseBeingSet = null;
    /// <summary>
    /// Opened in OnSlideBegin and completed and registered in OnSliderMouseUp.
    /// </summary>
    private TargetPoseAnimatableModifiedCommandState poseModifiedCommandState = null;

    /// <summary>
    /// While true, the on/off and trigger handlers return immediately.
    /// </summary>
    private bool controlMapEditingInProgress = false;

    public void Configure(EventCaster eventCaster) {
        this.eventCaster = eventCaster;
        canvas.worldCamera = CameraControl.Instance.GetCamera();

        if (eventCaster is CurvedEventCaster) {
            curveGroup.SetActive(true);
            onOffGroup.SetActive(false);
            triggerGroup.SetActive(false);
            colorGroup.SetActive(false);
            // The slider starts at the caster's home movement.
            curveSlider.value = (eventCaster as CurvedEventCaster).HomeMovement;
        }
        else if (eventCaster is OnOffEventCaster) {
            curveGroup.SetActive(false);
            onOffGroup.SetActive(true);
            triggerGroup.SetActive(false);
            colorGroup.SetActive(false);

            // Sets the on/off indicator to match the driver's current state without animating.
            if ((((eventCaster as OnOffEventCaster).GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget)).on) {
                onOffTween.Show(false);
            }
            else {
                onOffTween.IgnoreNextSetInactive();
                onOffTween.Hide(false);
            }
        }
        else if (eventCaster is TriggerEventCaster) {
            curveGroup.SetActive(false);
            onOffGroup.SetActive(false);
            colorGroup.SetActive(false);
            triggerGroup.SetActive(true);
        }
        else if (eventCaster is ColorEventCaster) {
            curveGroup.SetActive(false);
            onOffGroup.SetActive(false);
            colorGroup.SetActive(true);
            triggerGroup.SetActive(false);

            Color color = ColorDriverTargetUtil.DimensionalTargetToColor(eventCaster.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);
            colorImage.color = color;
        }

        // The view starts in the unselected state.
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide(false);

        // Events arrive only after Configure. OnDestroy undoes this registration, and checks first
        // that the manager still exists.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnDestroy() {
        if (EventsManager.Instance != null) {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Update() {
        // Turns off UI raycasting while any gizmo is hovered, so the slider and buttons don't take
        // clicks aimed at the gizmo.
        raycaster.enabled = !RTG.MonoSingleton<RTG.RTGizmosEngine>.Get.IsAnyGizmoHovered;
    }

    public void SetSelected() {
        selectionTween.Show();
    }

    public void SetUnselected() {
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide();
    }

    public void SetSliderMovement(float movement) {
        curveSlider.value = movement;
    }

    //from the slider
    public void OnSlideBegin() {
        if (targetPoseBeingSet != null) { //capture undo if we're setting the pose
            // The last argument is true when the pose does not yet have a target for this caster.
            poseModifiedCommandState = new TargetPoseAnimatableModifiedCommandState(targetPoseBeingSet,
                                                                                    eventCaster,
                                                                                    eventCaster.GetAnimatableDriver().GetCurrentTarget(),
                                                                                    targetPoseBeingSet.GetTargetForAnimatable(eventCaster) == null ? true : false);
        }
    }

    public void SetOnOff(bool on) {
        if (on) {
            if (!onOffTween.IsShown()) {
                onOffTween.Show();
            }
        }
        else {
            if (onOffTween.IsShown()) {
                onOffTween.IgnoreNextSetInactive();
                onOffTween.Hide();
            }
        }
    }

    //from the slider
    public void OnSliderAdjusted(float value) {
        // Without a driver there is nothing to jog.
        if (eventCaster.GetAnimatableDriver() == null) {
            return;
        }

        //if we're animating and haven't captured the initial state
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate && movementKeyframeEditedCommandState == null) {

            BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(eventCaster);
            if (track != null) {
                BotKeyframe keyframe = track.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);

                // Anything other than a movement keyframe, including no keyframe, sets the
                // creation flag instead of a snapshot.
                if (keyframe is MovementKeyframe) {
                    movementKeyframeEditedCommandState = new MovementKeyframeEditedCommandState(keyframe as MovementKeyframe);
                }
                else { //check if there isn't anything existing yet on the timeline, in which case we're actually going to create a new one
                    keyframeCreatedThisSlide = true;
                    //since we're creating a new event when we move normally, we don't need to capture ourselves
                }
            }
        }

        // A jog is sent only when the value differs from the current target, so repeated callbacks
        // with the same value send nothing.
        if (!Mathf.Approximately(value, (eventCaster.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement)) {
            List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>() { new MovementDriverTarget(eventCaster.GetAnimatableDriver(), value) };

            Jogger.SendJog(new Jogger.JogParams(targets) {
                curved = false,
                instant = true
            });
            // In Animate mode the jog is announced as keyframe-eligible. While a pose is being
            // set, it is announced as pose-eligible. Otherwise it is only a live jog.
            if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate) {
                EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));
            }
            else if (targetPoseBeingSet != null) {
                EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(targets));
            }
        }
    }

    //from the slider
    public void OnSliderMouseUp() {
        // Completes the pose undo with the target the driver ended the drag on.
        if (targetPoseBeingSet != null && poseModifiedCommandState != null) {
            poseModifiedCommandState.newTarget = eventCaster.GetAnimatableDriver().GetCurrentTarget();
            StudioUndo.Instance.RegisterCommandState(poseModifiedCommandState);
            poseModifiedCommandState = null;
        }

        //otherwise, snap back home if needed
        if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate && targetPoseBeingSet == null && !Mathf.Approximately(curveSlider.value, (eventCaster as CurvedEventCaster).HomeMovement)) {

            List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
            targets.Add(new MovementDriverTarget(eventCaster.GetAnimatableDriver(), (eventCaster as CurvedEventCaster).HomeMovement));
            Jogger.SendJog(new Jogger.JogParams(targets) {
                curved = true,
                instant = false
            });
        }

        //finalize the undo
        if (movementKeyframeEditedCommandState != null) {
            // Consider a drag that starts on an empty frame. The first change sets the flag, and a
            // later change may snapshot the keyframe the drag created. The flag then stops that
            // snapshot from being registered as an edit.
            if (!keyframeCreatedThisSlide) {
                movementKeyframeEditedCommandState.Recapture();
                StudioUndo.Instance.RegisterCommandState(movementKeyframeEditedCommandState);
            }
            movementKeyframeEditedCommandState = null;
        }
        // The flag is reset on every release, so each drag starts fresh.
        keyframeCreatedThisSlide = false;
    }

    //from the On/Off button
    public void OnButtonMouseDown() {
        if (controlMapEditingInProgress) { return; }

        OnOffKeyframeEditedCommandState onOffKeyframeEditedCommandState = null;

        //if we're animating and haven't captured the initial state
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate) {
            // The existing on/off keyframe is snapshotted before the toggle changes it.
            BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(eventCaster);
            if (track != null) {
                BotKeyframe keyframe = track.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);

                if (keyframe is OnOffKeyframe) {
                    onOffKeyframeEditedCommandState = new OnOffKeyframeEditedCommandState(keyframe as OnOffKeyframe);
                }
            }
        }

        // The new target is the opposite of the driver's current on state.
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>() { new OnOffDriverTarget(eventCaster.GetAnimatableDriver(),
                                                                    !(eventCaster.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on) };

        Jogger.SendJog(new Jogger.JogParams(targets) {
            curved = false,
            instant = true
        });
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate) {
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));

            if (onOffKeyframeEditedCommandState != null) {
                // Recapture runs after the jog and the keyframe event, so the undo entry stores
                // the keyframe as it is after those calls. No entry is made when the frame had no
                // on/off keyframe.
                onOffKeyframeEditedCommandState.Recapture();
                StudioUndo.Instance.RegisterCommandState(onOffKeyframeEditedCommandState);
            }
        }
    }

    //from the On/Off button
    public void OnButtonMouseUp() {
        if (controlMapEditingInProgress) { return; }

        // Outside Animate mode, releasing the button jogs back to onAtHome, but only if the
        // current state differs from it.
        if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate &&
            (eventCaster.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on !=
            (eventCaster as OnOffEventCaster).onAtHome) {

            List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
            targets.Add(new OnOffDriverTarget(eventCaster.GetAnimatableDriver(), (eventCaster as OnOffEventCaster).onAtHome));
            Jogger.SendJog(new Jogger.JogParams(targets) {
                curved = true,
                instant = false
            });
        }
    }

    public void OnTriggerButtonMouseDown() {
        if (controlMapEditingInProgress) { return; }

        // A trigger target carries no value, and no undo is captured for it.
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>() { new TriggerDriverTarget(eventCaster.GetAnimatableDriver()) };

        Jogger.SendJog(new Jogger.JogParams(targets) {
            curved = false,
            instant = true
        });
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate) {
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));
        }

    }

    public void HandleTriggerOccured() {
            // Plays the trigger transition every time the trigger view receives a target.
            triggerTransition.Show();
    }

    public void HandleEvent(BaseEvent baseEvent) {
        switch (baseEvent) {
            case UIEvent_BeginSetTargetPose uiEvent:
                targetPoseBeingSet = uiEvent.targetPose;
                break;
            case UIEvent_EndSetTargetPose _:
                targetPoseBeingSet = null;
                break;
            // Either event locks the slider and buttons. Only
            // UIEvent_ControlMapConfigurationCompleted unlocks them.
            case UIEvent_ControlMapEditingBegan _:
            case UIEvent_ShowControlMapConfiguration _:
                curveSlider.interactable = false;
                onOffButton.desiredInteractableState = false;
                triggerButton.desiredInteractableState = false;
                controlMapEditingInProgress = true;
                break;
            case UIEvent_ControlMapConfigurationCompleted _:
                curveSlider.interactable = true;
                onOffButton.desiredInteractableState = true;
                triggerButton.desiredInteractableState = true;
                controlMapEditingInProgress = false;
                break;
        }
    }

    internal void SetColor(Color color) {
        // Called by ColorEventCasterView to show the driver's current color.
        colorImage.color = color;
    }
}
