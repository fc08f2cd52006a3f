/*
 * Drives one row of a pose mixer UI for a single target pose. A slider sets that pose's weight in
 * the mixer's dimensional driver target, text shows the pose's name and value, and a highlight
 * follows the blend-target selection set. Configure must run first, because it stores the mixer
 * and pose that every other method reads and registers the row for events. A drag runs
 * OnSlideStart, then HandleSlide on each value change, then OnSlideComplete. In animate mode these
 * open an undo collapse, snapshot the keyframe at the selected frame once, and register that
 * snapshot as one undo command at the end. HandleEvent keeps the row's color and name in sync with
 * the pose.
 */
using UnityEngine;
using JalveVio.Core;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using System.Collections.Generic;
using JalveVio.Core.Events;
using UnityEngine.UI;
using TMPro;
using JalveVio.Core.Transitionable;

public class PoseMixerViewSubcell : MonoBehaviour, ISelectableView, IEventResponder
{
    [SerializeField] private Slider slider;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI valueText;
    [SerializeField] private TweenedTransitionableObject selectionTween;
    [SerializeField] private List<ColorModifier> colorModifiers;

    private PoseMixer poseMixer;
    private TargetPose tp;
    /// <summary>
    /// Undo snapshot of this pose's keyframe at the selected frame. It is created on the first
    /// slide step that finds a keyframe, then registered and cleared in OnSlideComplete.
    /// </summary>
    private DimensionalKeyframeEditedCommandState dimensionalKeyframeEditedCommandState;
    /// <summary>
    /// Set during a slide when there is no dimensional track or no keyframe to snapshot, so the
    /// rest of that slide skips capture. Reset in OnSlideComplete.
    /// </summary>
    private bool doNotCreateModifiedCommandState;

    public void Configure(PoseMixer poseMixer, TargetPose tp, bool shouldRegister)
    {
        this.poseMixer = poseMixer;
        this.tp = tp;
        // UpdateView looks up tp's index in the mixer, so both fields must be set before this
        // call.
        UpdateView(poseMixer.GetAnimatableDriver().GetCurrentTarget());
        nameText.text = tp.Name;
        // Unregistered rows always start hidden. Registered rows show the highlight only if the
        // pose is already selected.
        if (shouldRegister)
        {
            StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(tp, this);
            if (StudioSelectionManager.Instance.BlendTargetSelectionSet.itemIsSelected(tp))
            {
                selectionTween.Show(false);
            }
            else
            {
                selectionTween.IgnoreNextSetInactive();
                selectionTween.Hide(false);
            }
        }
        else
        {
            selectionTween.IgnoreNextSetInactive();
            selectionTween.Hide(false);
        }

        EventsManager.Instance.RegisterResponder(this, true);
        UpdateColor();
    }

    public void OnDestroy()
    {
        // The events manager may already be gone during teardown, so deregistering is skipped
        // then.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public ISelectable GetSelectable()
    {
        return tp;
    }

    public void HandleSlide(float val)
    {
        // Moving a pose slider also makes the mixer the single selected part, replacing any other
        // part selection.
        if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != poseMixer)
        {
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(poseMixer);
        }
        valueText.text = val.ToString("f2");

        // The pose's position in targetPoses is also its slot in targetMovements. For example, the
        // third pose (index 2) writes targetMovements[2].
        int index = poseMixer.targetPoses.IndexOf(tp);
        DimensionalMovementDriverTarget driverTargetToMove = poseMixer.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget;
        // The mixer's current target is changed in place, then sent as the jog below.
        driverTargetToMove.targetMovements[index] = new MovementDriverTarget(poseMixer.GetAnimatableDriver(), val);

        List<IAnimatableDriverTarget> targetsToSend = new List<IAnimatableDriverTarget>() { driverTargetToMove };

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            // Without a dimensional track for the mixer there is nothing to snapshot, so capture
            // is turned off for the rest of this slide.
            if (AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(poseMixer) is not DimensionalAnimationTrack dimensionalAnimtationTrack)
            {
                doNotCreateModifiedCommandState = true;
            }
            else if (!doNotCreateModifiedCommandState && dimensionalKeyframeEditedCommandState == null)
            {
                List<MovementKeyframe> movementKeyframes = new List<MovementKeyframe>();
                // Only the internal track at this pose's index is checked, and only at the
                // selected frame.
                if (dimensionalAnimtationTrack.internalTracks[index].GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) is MovementKeyframe movementKeyframe)
                {
                    movementKeyframes.Add(movementKeyframe);
                }
                if(movementKeyframes.Count > 0)
                {
                    dimensionalKeyframeEditedCommandState = new DimensionalKeyframeEditedCommandState(movementKeyframes);
                }
                else
                {
                    doNotCreateModifiedCommandState = true; //stops this from being undo centric as you move back and forth sometimes lowering it below the threshold for adding this keyframe type (muscles mostly)
                }
            }
            else if (!doNotCreateModifiedCommandState && dimensionalKeyframeEditedCommandState != null)
            {
                dimensionalKeyframeEditedCommandState.Recapture();
            }
        }
        
        // The jog carries just the one modified target and is marked instant.
        Jogger.JogParams jogParams = new Jogger.JogParams(targetsToSend);
        jogParams.instant = true;
        Jogger.SendJog(jogParams);

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            // Sent after the jog, and only in animate mode. It passes the pose index so receivers
            // know which dimension moved.
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targetsToSend, index));
        }
       
    }

    public void SetViewSelected()
    {
        selectionTween.Show();
    }

    public void SetViewUnselected()
    {
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide();
    }

    public void RegisterSelectableView()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(tp, this);
    }

    public void DeregisterSelectableView()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectableView(tp, this);
    }

    public void UpdateView(IAnimatableDriverTarget target)
    {
        int index = poseMixer.targetPoses.IndexOf(tp);
        float val = (target as DimensionalMovementDriverTarget).targetMovements[index].targetMovement;
        // SetValueWithoutNotify keeps this display refresh from firing the slider's value-changed
        // callback. The value text uses two decimals, so 0.456 shows as "0.46".
        slider.SetValueWithoutNotify(val);
        valueText.text = val.ToString("f2");
    }

    public void OnClickDetails()
    {
        // Clicking a row of a mixer that is not the single selected part only selects the mixer.
        // Selecting the pose takes a second click.
        if(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != poseMixer)
        {
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(poseMixer);
            return;
        }

        // Command or Control toggles the pose, and Shift only adds it. A plain click replaces the
        // selection only when the pose is not already selected, so clicking inside an existing
        // multi-selection keeps it.
        if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) || 
            Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            //additive Toggle
            if (StudioSelectionManager.Instance.BlendTargetSelectionSet.itemIsSelected(tp))
            {
                StudioSelectionManager.Instance.BlendTargetSelectionSet.RemoveFromSelection(tp);
            }
            else
            {
                StudioSelectionManager.Instance.BlendTargetSelectionSet.AddToSelection(tp);
            }
        }
        else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            StudioSelectionManager.Instance.BlendTargetSelectionSet.AddToSelection(tp);
        }
        else
        {
            if (!StudioSelectionManager.Instance.BlendTargetSelectionSet.itemIsSelected(tp))
            {
                StudioSelectionManager.Instance.BlendTargetSelectionSet.SetSelection(tp);
            }
        }
    }

    private void UpdateColor()
    {
        // Applies the pose's color to every color modifier on the row.
        foreach (ColorModifier cm in colorModifiers)
        {
            cm.SetColor(tp.Color);
        }
    }

    // MARK: IEventResponder support

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Only events about this row's own pose are handled: a color change recolors the row and a
        // hierarchy change refreshes its name.
        if (baseEvent is UIEvent_PartChangedColor partChangedColor)
        {
            if (partChangedColor.part == tp)
            {
                UpdateColor();
            }
        }
        else if (baseEvent is UIEvent_PartChangedForHierarchy partChangedForHierarchy)
        {
            if (partChangedForHierarchy.part == tp)
            {
                nameText.text = tp.Name;
            }
        }
    }

    public void OnSlideStart()
    {
        // The undo collapse is opened only in animate mode, matching the mode check that closes it
        // in OnSlideComplete.
        if(EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            StudioUndo.Instance.BeginCommandCollapse("Pose Mixer Animated");
        }
    }

    public void OnSlideComplete()
    {
        // Reset so the next slide may try to capture a snapshot again.
        doNotCreateModifiedCommandState = false;

        if(dimensionalKeyframeEditedCommandState != null)
        {
            // The snapshot is recaptured at the end of the slide and registered as one undo
            // command, then cleared so the next slide starts a new one.
            dimensionalKeyframeEditedCommandState.Recapture();
            StudioUndo.Instance.RegisterCommandState(dimensionalKeyframeEditedCommandState);
            dimensionalKeyframeEditedCommandState = null;
        }

        if(EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            StudioUndo.Instance.EndCommandCollapse();
        }
    }
}
