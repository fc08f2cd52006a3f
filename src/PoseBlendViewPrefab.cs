/*
 * Drives the on-canvas editor for a pose blend: it spawns one target view per weight point from a
 * 1D or 2D template and keeps them in spawnedPoints, keyed by weight point. As pose-blend and part
 * events arrive, it moves, recolors, rebuilds or removes those views. User input arrives through
 * OnSlide or the 2D dragger and goes to HandleDrag, which sends a new dimensional driver target to
 * the Jogger. UpdateView then writes the expressed target and pose weights back into the slider,
 * the dragger and the target views. A drag is expected to run BeginExpress, any number of
 * HandleDrag calls, then EndExpress. In Animate mode that sequence opens and closes an undo
 * command collapse and registers the keyframe edit captured during the drag.
 */
using DG.Tweening;
using RTG;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.UI;
using static PoseBlend;

public class PoseBlendViewPrefab : MonoBehaviour, IEventResponder
{
    public PoseBlend poseBlend;

    public Canvas canvas;
    public GraphicRaycaster raycaster;
    public TransitionableObject selectionTween;

    public GameObject oneDParent;
    public GameObject twoDParent;
    public RectTransform pos1D0;
    public RectTransform pos1D1;
    public RectTransform pos2D0;
    public RectTransform pos2D1;

    public Slider oneDSlider;
    public PoseBlend2DDragger twoDDragger;

    public GameObject weightPointTemplate1D;
    public GameObject weightPointTemplate2D;

    public List<Graphic> clearClickables;

    public List<ColorModifier> colorizable;

    /// <summary>
    /// Holds one target view per weight point; AddTargetView uses Dictionary.Add, which throws on a
    /// duplicate key, so each point can be spawned only once until its view is destroyed and
    /// removed.
    /// </summary>
    private Dictionary<PoseBlendWeightPoint, PoseBlendTargetView> spawnedPoints = new Dictionary<PoseBlendWeightPoint, PoseBlendTargetView>();
    private List<MovementAnimationTrack> tracksWithKeyframesAddedThisDrag = new List<MovementAnimationTrack>();

    /// <summary>
    /// Must run before anything else, because it sets poseBlend, which every event handler compares
    /// against. The weight dictionary is indexed by each weight point's target pose, so a pose
    /// missing from the driver's current weights raises KeyNotFoundException. The dragger is
    /// configured last, after the target views exist.
    /// </summary>
    public void Configure(PoseBlend poseBlend)
    {
        this.poseBlend = poseBlend;
        canvas.worldCamera = CameraControl.Instance.GetCamera();
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide(false);

        EventsManager.Instance.RegisterResponder(this, true);

        // The templates stay inactive so they never show themselves; AddTargetView switches them
        // on only while cloning.
        weightPointTemplate1D.gameObject.SetActive(false);
        weightPointTemplate2D.gameObject.SetActive(false);

        var currentWeightsOfPoses = (poseBlend.GetAnimatableDriver() as PoseBlendAnimatableDriver).GetWeightsOfTargetPosesForDriverTarget(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);

        // Only the parent matching the current dimension count is shown, so the other set of
        // controls stays hidden.
        oneDParent.SetActive(poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension);
        twoDParent.SetActive(poseBlend.blendDimensions == PoseBlend.BlendDimensions.TwoDimension);
        foreach (var point in poseBlend.weightPoints)
        {
            AddTargetView(point, currentWeightsOfPoses[point.targetPose]);
        }

        twoDDragger.Configure(poseBlend, this);
    }

    private void OnDestroy()
    {
        // EventsManager may already be gone during teardown, so deregistration is skipped when its
        // instance is null.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Update()
    {
        // Turns off UI raycasting while any transform gizmo is hovered, so pointer input reaches
        // the gizmo rather than these controls.
        raycaster.enabled = !RTGizmosEngine.Get.IsAnyGizmoHovered;
    }

    public void SetSelected()
    {
        selectionTween.Show();
    }

    public void SetUnselected()
    {
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide();
    }

    /// <summary>
    /// Clones the template for the current dimension under the template's own parent and records
    /// the clone in spawnedPoints. shouldRegister is passed so the new view matches the
    /// registration state last set by RegisterAllPoseTargetViews or DeregisterAllPoseTargetViews.
    /// </summary>
    private void AddTargetView(PoseBlendWeightPoint weightPoint, float targetWeight)
    {
        if (poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension)
        {
            // A clone copies the template's active state, so the template is switched on for the
            // Instantiate call and off again right after.
            weightPointTemplate1D.gameObject.SetActive(true);
            var weightPointView = Instantiate(weightPointTemplate1D.gameObject, weightPointTemplate1D.transform.parent).GetComponent<PoseBlendTargetView>();
            weightPointView.Configure(poseBlend, weightPoint, this, targetWeight, shouldRegister);
            spawnedPoints.Add(weightPoint, weightPointView);
            weightPointTemplate1D.gameObject.SetActive(false);
        }
        else
        {
            weightPointTemplate2D.gameObject.SetActive(true);
            var weightPointView = Instantiate(weightPointTemplate2D.gameObject, weightPointTemplate2D.transform.parent).GetComponent<PoseBlendTargetView>();
            weightPointView.Configure(poseBlend, weightPoint, this, targetWeight, shouldRegister);
            spawnedPoints.Add(weightPoint, weightPointView);
            weightPointTemplate2D.gameObject.SetActive(false);
        }
    }

    #region events

    /// <summary>
    /// Pose-blend events are ignored unless they name this view's poseBlend. Part-destroyed and
    /// color events are instead filtered by matching the part against the weight points' target
    /// poses.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_PoseBlendTargetPoseAdded postBlendTargetPoseAdded)
        {
            if (postBlendTargetPoseAdded.poseBlend != poseBlend)
                return;

            // Weights are read after the pose was added, so the new point's pose is expected to
            // have an entry here.
            var currentWeightsOfPoses = (poseBlend.GetAnimatableDriver() as PoseBlendAnimatableDriver).GetWeightsOfTargetPosesForDriverTarget(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);
            AddTargetView(postBlendTargetPoseAdded.weightPoint, currentWeightsOfPoses[postBlendTargetPoseAdded.weightPoint.targetPose]);

            foreach (var pose in currentWeightsOfPoses.Keys)
            {
                spawnedPoints[postBlendTargetPoseAdded.weightPoint].UpdateImageWeight(currentWeightsOfPoses[postBlendTargetPoseAdded.weightPoint.targetPose]);
            }
        }
        else if (baseEvent is UIEvent_PoseBlendWeightPointChanged poseBlendWeightPointChanged)
        {
            if (poseBlendWeightPointChanged.poseBlend != poseBlend)
                return;
            // Each changed point must already have a view. It is moved to its new position and its
            // weight image is refreshed from the driver's current target.
            foreach (PoseBlendWeightPoint wp in poseBlendWeightPointChanged.weightPoints)
            {
                spawnedPoints[wp].UpdatePosition();
                var currentWeightsOfPoses = (poseBlend.GetAnimatableDriver() as PoseBlendAnimatableDriver).GetWeightsOfTargetPosesForDriverTarget(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);
                foreach (var pose in currentWeightsOfPoses.Keys)
                {
                    spawnedPoints[wp].UpdateImageWeight(currentWeightsOfPoses[wp.targetPose]);
                }
            }
        }
        else if (baseEvent is UIEvent_PoseBlendChangedDimensions poseBlendChangedDimensions)
        {
            if (poseBlendChangedDimensions.poseBlend != poseBlend)
                return;
            // Switching between 1D and 2D needs the other template, so every existing view is
            // deregistered and destroyed, and all weight points are spawned again.
            oneDParent.SetActive(poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension);
            twoDParent.SetActive(poseBlend.blendDimensions == PoseBlend.BlendDimensions.TwoDimension);

            foreach (var wp in spawnedPoints.Keys)
            {
                spawnedPoints[wp].DeregisterSelectableView();
                Destroy(spawnedPoints[wp].gameObject);
            }
            // The dictionary is reset after the loop rather than emptied inside it, because
            // changing a dictionary while enumerating its keys throws.
            spawnedPoints = new Dictionary<PoseBlendWeightPoint, PoseBlendTargetView>();

            var currentWeightsOfPoses = (poseBlend.GetAnimatableDriver() as PoseBlendAnimatableDriver).GetWeightsOfTargetPosesForDriverTarget(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);
            foreach (var point in poseBlend.weightPoints)
            {
                AddTargetView(point, currentWeightsOfPoses[point.targetPose]);
            }
        }
        else if (baseEvent is UIEvent_PoseBlendTargetPoseRemoved poseBlendTargetPoseRemoved)
        {
            if (poseBlendTargetPoseRemoved.poseBlend != poseBlend)
                return;

            // Each removed weight point must still be in spawnedPoints, or the indexer throws
            // KeyNotFoundException.
            foreach (PoseBlendWeightPoint wp in poseBlendTargetPoseRemoved.weightPoints)
            {
                spawnedPoints[wp].DeregisterSelectableView();
                Destroy(spawnedPoints[wp].gameObject);
                spawnedPoints.Remove(wp);
            }
        }
        else if (baseEvent is UIEvent_PartsDestroyed partsDestroyed)
        {
            // Matches are collected first and removed in a second pass, since spawnedPoints cannot
            // change while its keys are enumerated. Parts that are not TargetPose are skipped, and
            // for each destroyed pose only the first matching weight point is taken.
            List<PoseBlendWeightPoint> matchingWeightpoints = new List<PoseBlendWeightPoint>();

            foreach (var part in partsDestroyed.parts)
            {
                if(part is TargetPose)
                foreach (var weightPoint in spawnedPoints.Keys)
                {
                    if(weightPoint.targetPose == (part as TargetPose))
                    {
                        matchingWeightpoints.Add(weightPoint); 
                        break;
                    }
                }
            }

            foreach (var matchingWeightpoint in matchingWeightpoints)
            {
                spawnedPoints[matchingWeightpoint].DeregisterSelectableView();
                Destroy(spawnedPoints[matchingWeightpoint].gameObject);
                spawnedPoints.Remove(matchingWeightpoint);
            }
        }
        else if (baseEvent is UIEvent_PartChangedColor partChangedColor)
        {
            // Only target-pose colors matter here; every weight point using that pose redraws its
            // color.
            if (!(partChangedColor.part is TargetPose))
                return;

            foreach (var key in spawnedPoints.Keys)
            {
                if (key.targetPose == partChangedColor.part)
                    spawnedPoints[key].UpdateColor();
            }
        }
        else if (baseEvent is UIEvent_ControlMapEditingBegan || baseEvent is UIEvent_ShowControlMapConfiguration)
        {
            // The slider and dragger stay locked while a control map is edited or its
            // configuration is shown, and unlock when configuration completes.
            LockInteractivity();
        }
        else if (baseEvent is UIEvent_ControlMapConfigurationCompleted)
        {
            UnlockInteractivity();
        }
    }

    /// <summary>
    /// Starts a drag: it notifies the part view and clears the blend-target selection. In Animate
    /// mode it also opens an undo command collapse, which EndSliderDrag ends.
    /// </summary>
    public void BeginExpress()
    {
        (poseBlend.partView as PoseBlendView).HandleDraggerBegan();
        StudioSelectionManager.Instance.BlendTargetSelectionSet.ClearSelection();

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            StudioUndo.Instance.BeginCommandCollapse("Pose Blend Animated");
        }

        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendBeganExpress(poseBlend));
    }

    /// <summary>
    /// Ends the drag; EndSliderDrag then registers any captured keyframe edit and, in Animate mode,
    /// ends the command collapse.
    /// </summary>
    public void EndExpress()
    {
        (poseBlend.partView as PoseBlendView).HandleDraggerEnded();
        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendEndExpress(poseBlend));
        EndSliderDrag();
    }

    /// <summary>
    /// Builds a two-axis target from x and y and jogs the blend to it. A null x keeps the current
    /// first axis, which is how the 1D slider changes only y. Example: with the blend at (0.3,
    /// 0.5), HandleDrag(null, 0.8) builds the target (0.3, 0.8).
    /// </summary>
    public void HandleDrag(float? x, float y)
    {
        if (!x.HasValue)
            x = (poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget).targetMovements[0].targetMovement;

        var movementDriverTargetX = new MovementDriverTarget(poseBlend.GetAnimatableDriver(), x.Value);
        var movementDriverTargetY = new MovementDriverTarget(poseBlend.GetAnimatableDriver(), y);

        var dimensionalDriverTarget = new DimensionalMovementDriverTarget(poseBlend.GetAnimatableDriver(), new List<MovementDriverTarget>() { movementDriverTargetX, movementDriverTargetY });

        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>() { dimensionalDriverTarget };

        // By default the jog is applied at once and without curving, so the blend follows the
        // pointer directly.
        var jogParams = new Jogger.JogParams(targets);
        jogParams.curved = false;
        jogParams.instant = true;

        bool isEmptyAnimation = false;

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            var track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(poseBlend) as DimensionalAnimationTrack;
            // When the selected clip has no track or no keyframes, the jog instead runs curved
            // over time and also covers the sub-animatable targets. The controls stay locked until
            // the jog's onComplete fires. Setting doNotCreateModifiedCommandState stops keyframe
            // capture for the rest of the drag.
            if (track == null || track.GetAllKeyframes().Count == 0)
            {
                isEmptyAnimation = true;
                jogParams.curved = true;
                jogParams.instant = false;
                LockInteractivity();
                jogParams.onComplete += completed => UnlockInteractivity();

                jogParams.animatablesToIgnoreSubanimatablesAndSiblings.Add(dimensionalDriverTarget);
                List<IAnimatableDriverTarget> tempTargets = new List<IAnimatableDriverTarget>();
                tempTargets.Add(dimensionalDriverTarget);
                tempTargets.AddRange(poseBlend.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(dimensionalDriverTarget, true));
                jogParams.targets = tempTargets;

                doNotCreateModifiedCommandState = true;
            }
            else if (!doNotCreateModifiedCommandState && dimensionalKeyframeEditedCommandState == null)
            {
                // On the first drag call over an existing track, this collects every
                // MovementKeyframe at the selected frame across the internal tracks into one
                // command state. If no keyframe sits on that frame, capture is switched off until
                // EndSliderDrag resets it.
                List<MovementKeyframe> editedKeyframes = new List<MovementKeyframe>();
                for (int i = 0; i < track.internalTracks.Count; i++)
                {
                    if (track.internalTracks[i].GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) is MovementKeyframe movementKeyframe)
                    {
                        editedKeyframes.Add(movementKeyframe);
                    }
                }
                if (editedKeyframes.Count > 0)
                {
                    dimensionalKeyframeEditedCommandState = new DimensionalKeyframeEditedCommandState(editedKeyframes);
                }
                else
                {
                    doNotCreateModifiedCommandState = true;
                }
            }
            else if (!doNotCreateModifiedCommandState)
            {
                // Later calls in the same drag refresh the already captured state.
                dimensionalKeyframeEditedCommandState.Recapture();
            }
        }

        Jogger.SendJog(jogParams);

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            // When the track was empty, Jogger.locked is true only while the keyframe-eligible
            // event is dispatched, and it is set back to false in every case.
            if (isEmptyAnimation)
            {
                Jogger.locked = true;
            }
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));
            Jogger.locked = false;
        }
    }

    /// <summary>
    /// Slider callback; it passes only y, so x keeps its current value.
    /// </summary>
    public void OnSlide(float val)
    {
        HandleDrag(null, val);
    }

    /// <summary>
    /// Writes an expressed target back into the controls, and targetMovements needs at least two
    /// entries. A 1D blend shows only the second (y) value; it is set without notify, so OnSlide is
    /// not fired and no new jog is sent. Every pose in poseWeights must map to a weight point that
    /// has a spawned view.
    /// </summary>
    public void UpdateView(DimensionalMovementDriverTarget dimensionalMovementDriverTarget, Dictionary<TargetPose, float> poseWeights)
    {
        float x = dimensionalMovementDriverTarget.targetMovements[0].targetMovement;
        float y = dimensionalMovementDriverTarget.targetMovements[1].targetMovement;

        if (poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension)
        {
            oneDSlider.SetValueWithoutNotify(y);
        }
        else
        {
            twoDDragger.UpdatePosition(new Vector2(x, y));
        }

        foreach (var pose in poseWeights.Keys)
        {
            var wp = poseBlend.GetBlendWeightPointForPose(pose);
            spawnedPoints[wp].UpdateImageWeight(poseWeights[wp.targetPose]);
        }
    }
    #endregion

    /// <summary>
    /// Registration state that AddTargetView applies to target views spawned later.
    /// </summary>
    private bool shouldRegister = false;

    public void RegisterAllPoseTargetViews()
    {
        foreach (var spawnedPoint in spawnedPoints.Keys)
        {
            spawnedPoints[spawnedPoint].RegisterSelectableView();
        }
        shouldRegister = true;
    }

    public void DeregisterAllPoseTargetViews()
    {
        foreach (var spawnedPoint in spawnedPoints.Keys)
        {
            spawnedPoints[spawnedPoint].DeregisterSelectableView();
        }
        shouldRegister = false;
    }

    public void ClearBlendSelection()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.ClearSelection();
    }

    /// <summary>
    /// Turns raycasting on or off for the listed graphics, so they can or cannot receive clicks.
    /// </summary>
    public void MakeClearClickable(bool clickable)
    {
        foreach (var clearClickable in clearClickables)
        {
            clearClickable.raycastTarget = clickable;
        }
    }

    public void LockInteractivity()
    {
        oneDSlider.interactable = false;
        twoDDragger.LockInteractivity();
    }

    public void UnlockInteractivity()
    {
        oneDSlider.interactable = true;
        twoDDragger.UnlockInteractivity();
    }

    /// <summary>
    /// Both fields last for a single drag. The flag blocks keyframe capture for the rest of the
    /// drag, and the state holds the keyframes captured on the first drag call; EndSliderDrag
    /// resets both.
    /// </summary>
    private bool doNotCreateModifiedCommandState = false;
    private DimensionalKeyframeEditedCommandState dimensionalKeyframeEditedCommandState = null;
    /// <summary>
    /// Recapturing before registering gives the command the keyframes' values after the last jog.
    /// Clearing the state afterwards lets the next drag capture afresh.
    /// </summary>
    public void EndSliderDrag()
    {
        doNotCreateModifiedCommandState = false;

        // recapture and register command for the keyframe edit
        if (dimensionalKeyframeEditedCommandState != null)
        {
            dimensionalKeyframeEditedCommandState.Recapture();
            StudioUndo.Instance.RegisterCommandState(dimensionalKeyframeEditedCommandState);
            dimensionalKeyframeEditedCommandState = null;
        }

        // Closes the collapse opened in BeginExpress; the mode is checked again here, so both
        // calls must see Animate for them to pair up.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            StudioUndo.Instance.EndCommandCollapse();
        }
    }
}
