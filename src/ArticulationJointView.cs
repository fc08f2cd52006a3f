/*
 * Draws and edits one articulation joint in the studio scene, keeping its transform, collider,
 * highlight and transform gizmos in step with the joint's axis, offsets and current movement
 * target. Configure builds the collider and model, then HandleAxisChange sizes everything for the
 * axis. After that, HandleEvent and OnSelectionChanged drive the view as it moves between
 * configure mode, animate mode, target-pose editing and physics simulation. The joint's pose is
 * derived, not stored: it is the home transform plus an offset interpolated between offsetMin and
 * offsetMax by the driver's targetMovement, unless a simulated physics node is being followed.
 * Each gizmo drag is bracketed by begin and end handlers: the begin handler fills an undo
 * command-state field, and the end handler registers it with StudioUndo and clears the field.
 */
using DG.Tweening;
using HighlightPlus;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.InputSystem;

public class ArticulationJointView : PartView
{
    /// <summary>
    /// Multiplier from part.Size.x to the rotate gizmo's scale; with Size.x 2 the scale is 0.065.
    /// It is applied both when the gizmo is created and in UpdateViewSize.
    /// </summary>
    private const float ROTATION_SCALE_FACTOR = 0.0325f;
    ArticulationJoint articulationJoint;

    BoxCollider boxCollider;

    RTG.MoveGizmo moveOffsetGizmo;
    RTG.RotationGizmo rotateOffsetGizmo;
    ArticulationJointViewModel viewModel;

    /// <summary>
    /// The offset (Home, Minimum or Maximum) the configure UI last selected for this joint.
    /// GetDesiredGizmo uses it to choose between the base gizmo and an offset gizmo, and the drag
    /// handlers use it to decide which offset a drag records.
    /// </summary>
    ArticulationJoint.OffsetType selectedOffsetTarget;
    /// <summary>
    /// Undo state for an offset drag in configure mode. It is created at drag begin holding the old
    /// offsetMin or offsetMax, then completed and registered at drag end.
    /// </summary>
    JointOffsetChangedCommandState jointOffsetChangedCommandState;

    /// <summary>
    /// Undo state for the keyframe at the selected frame during an animate-mode drag. It is
    /// recaptured at drag begin and again at drag end, just before registration.
    /// </summary>
    MovementKeyframeEditedCommandState movementKeyframeEditedCommandState;

    /// <summary>
    /// The running DOTween axis preview. Its onComplete sets it back to null, so a non-null value
    /// means a preview is still playing and must be killed before another starts.
    /// </summary>
    Sequence axisPreviewSequence;

    /// <summary>
    /// When set, UpdateTransformToExpectedForMovement copies this physics node's body world
    /// transform instead of computing the driven pose.
    /// </summary>
    PhysicsChainNodeView simNodeViewToFollow;

    /// <summary>
    /// Undo state for changing this joint's target inside the pose being edited, filled between
    /// drag begin and drag end.
    /// </summary>
    TargetPoseAnimatableModifiedCommandState poseAnimatableModifiedCommandState;

    /// <summary>
    /// True while a pose is being edited and some animatable in it lists this joint among its
    /// driver's sibling animatables. While it is set, selection changes and jogs are ignored by
    /// this view.
    /// </summary>
    bool obscuredDuringPoseEdit;

    /// <summary>
    /// Only one size field is used; every size calculation in this class reads part.Size.x alone.
    /// </summary>
    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        // Every other member dereferences this cast without a check, so the view must be
        // configured with an ArticulationJoint.
        articulationJoint = part as ArticulationJoint;

        boxCollider = gameObject.AddComponent<BoxCollider>();
        // Placeholder values only; HandleAxisChange below replaces the size and center with
        // axis-specific values scaled by the part size.
        boxCollider.size = new Vector3(0.2f, 0.5f, 0.2f);
        boxCollider.center = new Vector3(0, 0.18f, 0);
        // Registers the box as the single collider the base class treats as belonging to this
        // part.
        partColliders = new List<Collider> { boxCollider };

        GameObject newModel = Instantiate(partSerializationDepot.jointModelPrefab, modelParent.transform);
        viewModel = newModel.GetComponent<ArticulationJointViewModel>();
        // The model must be configured before HandleAxisChange, which calls viewModel.SetAxis.
        viewModel.Configure(articulationJoint);

        // Sets the model axis, the collider and the transform from the joint's current axis and
        // movement. It needs boxCollider and viewModel created above.
        HandleAxisChange();

        // The true argument includes inactive children, so parts of the model that are hidden now
        // are still tinted and highlighted.
        this.meshRenderers = viewModel.modelParent.GetComponentsInChildren<MeshRenderer>(true).ToList();

        highlight.SetTargets(transform, meshRenderers.ToArray());
        highlight.outlineIndependent = false;
        // With the outline always on top and see-through enabled whenever occluded, the joint
        // stays visible inside other geometry.
        highlight.outlineVisibility = Visibility.AlwaysOnTop;
        highlight.seeThrough = SeeThroughMode.AlwaysWhenOccluded;
        // UpdateColor pushes part.Color into the renderers and the highlight before the highlight
        // materials are rebuilt and refreshed.
        UpdateColor();
        highlight.UpdateMaterialProperties();
        highlight.Refresh();

        gameObject.layer = 10;

        // Applies the size-dependent collider, model scale and rotate-gizmo scale.
        UpdateViewSize();
    }

    /// <summary>
    /// Outside animate mode there are three cases: editing a pose in which this joint is free,
    /// editing a pose in which it is obscured (the change is ignored), or normal configure
    /// selection. In animate mode, handle visibility is recomputed by UpdateHandleForAnimationMode
    /// instead.
    /// </summary>
    protected override void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate)
        {
            if (poseBeingEdited != null && !obscuredDuringPoseEdit)
            {
                // During pose editing the handle is shown when nothing is selected, when this
                // joint is selected, or when the pose itself is the sole selection. Any other
                // selection hides it.
                if (selectedItems.Count == 0)
                {
                    ShowHandle();
                }
                else if (isSelected) //we picked this
                {
                    ShowHandle();
                }
                else if (selectedItems.Count == 1 && selectedItems[0] == poseBeingEdited) //allow root structure selection
                {
                    ShowHandle();
                }
                else
                {
                    HideHandle();
                }
            }
            else if (obscuredDuringPoseEdit)
            {
                // An obscured joint keeps its current handle state until
                // UIEvent_TargetPoseAnimatablesRemoved finds it no longer obscured.
                return;
            }
            else
            {
                base.OnSelectionChanged(selectedItems, newlySelected, unselected);
                // An unselected joint gets the chain colouring only when the single selected item
                // is a Structure with a chain root whose chain has a node for this joint.
                // Selecting that same Structure together with any second item clears the
                // colouring.
                if (!isSelected)
                {
                    viewModel.ShowHint();
                    bool setHighlight = false;
                    if (selectedItems.Count == 1 && selectedItems[0] is Structure && (selectedItems[0] as Structure).associatedChainRoot != null)
                    {
                        foreach (PhysicsChainNode node in (selectedItems[0] as Structure).associatedChainRoot.parentChain.nodes)
                        {
                            if (node.nodeJoint == part)
                            {
                                setHighlight = true;
                                break;
                            }
                        }
                    }

                    if (setHighlight)
                    {
                        highlight.highlighted = true;
                        SetChildOfSelectedRootChain();
                    }
                    else
                    {
                        highlight.highlighted = false;
                        UnSetChildOfSelectedRootChain();
                    }
                }
                else
                {
                    // A selected joint drops the chain colouring and falls back to the normal
                    // selection look.
                    UnSetChildOfSelectedRootChain();
                }
            }
        }
        else
        {
            UpdateHandleForAnimationMode();
        }
    }

    /// <summary>
    /// Decides handle and hint visibility in animate mode. The handle appears only when the joint
    /// is not obscured and it is either selected or nothing is selected. Otherwise the handle is
    /// hidden, and the hint is shown unless the joint is obscured.
    /// </summary>
    private void UpdateHandleForAnimationMode()
    {
        // While a control scheme edit instance exists, the handle is hidden whatever the mode.
        if(ControlSchemeManager.Instance.editInstance != null)
        {
            HideHandle();
            return;
        }

        // This check comes after the edit-instance test, so the handle is hidden during such edits
        // even outside animate mode.
        if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate) { return; }

        // Here, obscured means the selected clip reports some other animatable that obscures this
        // joint.
        bool isObscured = AnimationManager.Instance.selectedAnimationClip.GetAnimatableThatObscuresAnimatable(articulationJoint) != null;

        // Bolt projects also test against every animatable in the part depot, with this joint
        // removed from the list so it cannot obscure itself.
        if (ProjectDefaults.Instance.BoltProject)
        {
            List<IAnimatable> otherAnimatables = PartDepot.Instance.GetAllAnimatables();

            if (otherAnimatables.Contains(articulationJoint))
            {
                otherAnimatables.Remove(articulationJoint);
            }

            if (ObscuredAnimatableUtility.GetAnimatableThatObscuresAnimatable(articulationJoint, otherAnimatables) != null)
            {
                isObscured = true;
            }
        }

        if (!isObscured && (isSelected || StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count == 0))
        {
            ShowHandle();
            UpdateJointHandleAxis();
            viewModel.HideHint();
        }
        else
        {
            HideHandle();
            if (isObscured)
            {
                viewModel.HideHint();
            }
            else
            {
                viewModel.ShowHint();
            }
        }
    }

    /// <summary>
    /// Derives the local position. The offsets are lerped by the driver's targetMovement
    /// (Mathf.Lerp clamps it to 0..1), the result is placed on the chosen axis, rotated by the home
    /// rotation and added to the home position. Example: home (0,2,0), identity rotation, PosY, min
    /// -1, max 3 and movement 0.5 give 1, so the result is (0,3,0). For rotation axes the offset
    /// stays zero and the home position is returned.
    /// </summary>
    public Vector3 GetExpectedCurrentLocalPosition()
    {
        Vector3 homePos = part.HomeLocalPosition;

        // The driver's current target is assumed to be a MovementDriverTarget; the as-cast yields
        // null for any other type.
        float movementValue = (articulationJoint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement;
        float expectedValue = Mathf.Lerp(articulationJoint.offsetMin, articulationJoint.offsetMax, movementValue);

        Vector3 offset = Vector3.zero;

        switch (articulationJoint.axis)
        {
            case ArticulationJoint.AxisType.PosX:
                offset.x = expectedValue;
                break;
            case ArticulationJoint.AxisType.PosY:
                offset.y = expectedValue;
                break;
            case ArticulationJoint.AxisType.PosZ:
                offset.z = expectedValue;
                break;
        }
        // Rotating by the home rotation makes the slide run along the joint's own axis rather than
        // the parent's.
        offset = part.HomeLocalRotation * offset;
        homePos += offset;

        return homePos;
    }

    /// <summary>
    /// Appends three 0.25 s steps to axisPreviewSequence, which the caller must already have
    /// created: +45 degrees about the joint's axis, -45 degrees, then back to the home rotation.
    /// The targets are absolute, so the preview always ends at the home rotation.
    /// </summary>
    private void DoRotatePreview()
    {
        var homeRot = part.HomeLocalRotation;


        float bigRotationAngle = 45;

        var forwardRotation = homeRot;
        var backwardRotation = homeRot;

        switch (articulationJoint.axis)
        {
            case ArticulationJoint.AxisType.RotX:
                // Right-multiplying applies the angle about the axis in the home rotation's own
                // frame.
                forwardRotation = forwardRotation * Quaternion.AngleAxis(bigRotationAngle, new Vector3(1, 0, 0));
                backwardRotation = backwardRotation * Quaternion.AngleAxis(bigRotationAngle * -1f, new Vector3(1, 0, 0));
                break;
            case ArticulationJoint.AxisType.RotY:
                forwardRotation = forwardRotation * Quaternion.AngleAxis(bigRotationAngle, new Vector3(0, 1, 0));
                backwardRotation = backwardRotation * Quaternion.AngleAxis(bigRotationAngle * -1f, new Vector3(0, 1, 0));
                break;
            case ArticulationJoint.AxisType.RotZ:
                forwardRotation = forwardRotation * Quaternion.AngleAxis(bigRotationAngle, new Vector3(0, 0, 1));
                backwardRotation = backwardRotation * Quaternion.AngleAxis(bigRotationAngle * -1f, new Vector3(0, 0, 1));
                break;
        }


        axisPreviewSequence.Append(transform.DOLocalRotateQuaternion(forwardRotation, 0.25f));
        axisPreviewSequence.Append(transform.DOLocalRotateQuaternion(backwardRotation, 0.25f));
        axisPreviewSequence.Append(transform.DOLocalRotateQuaternion(homeRot, 0.25f));

        return;
    }

    public Quaternion GetExpectedCurrentLocalRotation()
    {
        // Uses the same driver lookup and MovementDriverTarget cast as
        // GetExpectedCurrentLocalPosition.
        float movementValue = (articulationJoint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement;

        return GetExpectedLocalRotationForMovement(movementValue);
    }

    /// <summary>
    /// Lerps the offsets by movement and turns the home rotation by that many degrees about the
    /// joint's local axis. Example: RotZ with min -90, max 90 and movement 0.75 gives 45 degrees
    /// about local Z. Position axes return the home rotation unchanged.
    /// </summary>
    public Quaternion GetExpectedLocalRotationForMovement(float movement)
    {
        var homeRot = part.HomeLocalRotation;

        float expectedValue = Mathf.Lerp(articulationJoint.offsetMin, articulationJoint.offsetMax, movement);

        switch (articulationJoint.axis)
        {
            case ArticulationJoint.AxisType.RotX:
                homeRot = homeRot * Quaternion.AngleAxis(expectedValue, new Vector3(1, 0, 0));
                break;
            case ArticulationJoint.AxisType.RotY:
                homeRot = homeRot * Quaternion.AngleAxis(expectedValue, new Vector3(0, 1, 0));
                break;
            case ArticulationJoint.AxisType.RotZ:
                homeRot = homeRot * Quaternion.AngleAxis(expectedValue, new Vector3(0, 0, 1));
                break;
        }

        return homeRot;
    }

    /// <summary>
    /// Public hook that reapplies either the driven pose or the followed simulation pose.
    /// </summary>
    public void HandleJointExpressed()
    {
        UpdateTransformToExpectedForMovement();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        //gizmo position gets messed up sometimes if transform of the board view is modified
        //so reset it to shore up any floating point errors
        if (activeGizmo != null)
        {
            // The dictionary lookup throws if activeGizmo is missing, so activeGizmo must be a key
            // of gizmosToTransformGizmo whenever it is set.
            gizmosToTransformGizmo[activeGizmo].RefreshRotation();
            gizmosToTransformGizmo[activeGizmo].Gizmo.Transform.Position3D = transform.position;
        }
    }

    /// <summary>
    /// Dispatches on the event type, always after the base handling has run. Joint-specific events
    /// return early when they carry a different joint.
    /// </summary>
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_JointSelectedOffsetChanged jointSelectedOffsetChanged)
        {
            if (jointSelectedOffsetChanged.joint != articulationJoint) { return; }

            // Stored first because GetDesiredGizmo reads it to choose between the base gizmo
            // (Home) and an offset gizmo.
            selectedOffsetTarget = jointSelectedOffsetChanged.jointOffsetTarget;

            ShowHandle();
            switch (jointSelectedOffsetChanged.jointOffsetTarget)
            {
                case ArticulationJoint.OffsetType.Minimum:
                    // The casts below assume the active gizmo maps to a JointOffsetGizmo, which
                    // holds for both offset gizmos created in this class. offsetToModify tells
                    // that gizmo which offset the drag edits.
                    UpdateJointHandleAxis();
                    ((JointOffsetGizmo)gizmosToTransformGizmo[activeGizmo]).offsetToModify = ArticulationJoint.OffsetType.Minimum;
                    viewModel.HideHint();
                    break;
                case ArticulationJoint.OffsetType.Maximum:
                    UpdateJointHandleAxis();
                    ((JointOffsetGizmo)gizmosToTransformGizmo[activeGizmo]).offsetToModify = ArticulationJoint.OffsetType.Maximum;
                    viewModel.HideHint();
                    break;
                case ArticulationJoint.OffsetType.Home:
                    viewModel.ShowHint();
                    break;
            }
        }
        else if (baseEvent is UIEvent_JointOffsetsChanged jointHomeChanged)
        {
            if (jointHomeChanged.joint != articulationJoint) { return; }

            // The offsets changed, so the driven pose is recomputed from them.
            UpdateTransformToExpectedForMovement();
        }
        else if (baseEvent is UIEvent_ArticulationJointAxisChanged axisEvent)
        {
            if (axisEvent.joint != articulationJoint) { return; }

            ShowHandle();
            HandleAxisChange();
        }
        else if (baseEvent is UIEvent_SetModeAnimate)
        {
            UpdateHandleForAnimationMode();
        }
        else if (baseEvent is UIEvent_SetModeConfigure)
        {
            // On entering configure mode, the handle is kept only if this joint is the sole
            // selection. The chain colouring is reapplied when the sole selection is a Structure
            // whose chain includes this joint. Unlike OnSelectionChanged, nothing here clears an
            // existing chain colouring.
            viewModel.ShowHint();

            if(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() == null || StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != part)
                HideHandle();

            bool setHighlight = false;
            if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != null && StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is Structure && (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() as Structure).associatedChainRoot != null)
            {
                foreach (PhysicsChainNode node in (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() as Structure).associatedChainRoot.parentChain.nodes)
                {
                    if (node.nodeJoint == part)
                    {
                        setHighlight = true;
                        break;
                    }
                }
            }

            if (setHighlight)
            {
                highlight.highlighted = true;
                SetChildOfSelectedRootChain();
            }
        }
        else if (baseEvent is UIEvent_UndoStackChanged commandEvent)
        {
            // Any undo-stack change other than Added, such as an undo or redo, that involves a
            // joint offset command re-poses the joint from its restored offsets.
            if (StudioUndo.CommandStateIsOrContainsType<JointOffsetChangedCommandState>(commandEvent.commandState)
                && commandEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                UpdateTransformToExpectedForMovement();
            }

            // Undoing or redoing a physics chain configuration moves the centre-of-mass marker,
            // but only for a joint in an Advanced chain.
            if (StudioUndo.CommandStateIsOrContainsType<PhysicsChainNodeConfigurationChanged>(commandEvent.commandState)
                && commandEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                if(articulationJoint.associatedNode != null && articulationJoint.associatedNode.parentChain.configType == PhysicsChain.ConfigType.Advanced)
                    viewModel.UpdateCenterOfMassPosition(articulationJoint.associatedNode.configuration.CenterOfMass);
            }
        }
        else if (baseEvent is UIEvent_PreviewArticulationJointAxis previewEvent)
        {
            if (previewEvent.joint != articulationJoint) { return; }

            // A preview that is still playing is killed and the joint snapped back to its expected
            // pose, so the new preview starts from the driven pose rather than mid-animation.
            if (axisPreviewSequence != null)
            {
                axisPreviewSequence.Kill();
                UpdateTransformToExpectedForMovement();
            }

            axisPreviewSequence = DOTween.Sequence();

            switch (articulationJoint.axis)
            {
                case ArticulationJoint.AxisType.PosX:
                    // Relative moves of +0.5, -1 and +0.5 on one component of the local position
                    // add up to zero, so after 0.75 s the joint is back where it started.
                    axisPreviewSequence.Append(transform.DOLocalMoveX(0.5f, 0.25f).SetRelative());
                    axisPreviewSequence.Append(transform.DOLocalMoveX(-1f, 0.25f).SetRelative());
                    axisPreviewSequence.Append(transform.DOLocalMoveX(0.5f, 0.25f).SetRelative());
                    break;
                case ArticulationJoint.AxisType.PosY:
                    axisPreviewSequence.Append(transform.DOLocalMoveY(0.5f, 0.25f).SetRelative());
                    axisPreviewSequence.Append(transform.DOLocalMoveY(-1f, 0.25f).SetRelative());
                    axisPreviewSequence.Append(transform.DOLocalMoveY(0.5f, 0.25f).SetRelative());
                    break;
                case ArticulationJoint.AxisType.PosZ:
                    axisPreviewSequence.Append(transform.DOLocalMoveZ(0.5f, 0.25f).SetRelative());
                    axisPreviewSequence.Append(transform.DOLocalMoveZ(-1f, 0.25f).SetRelative());
                    axisPreviewSequence.Append(transform.DOLocalMoveZ(0.5f, 0.25f).SetRelative());
                    break;
                case ArticulationJoint.AxisType.RotX:
                case ArticulationJoint.AxisType.RotY:
                case ArticulationJoint.AxisType.RotZ:
                    DoRotatePreview();
                    break;
            }

            // Clearing the field on completion lets the next preview skip the kill-and-reset step.
            axisPreviewSequence.onComplete += () =>
            {
                axisPreviewSequence = null;
            };
        }
        else if (baseEvent is UIEvent_SimulationCleared)
        {
            // Stops following the simulation and returns the joint to its driven pose.
            simNodeViewToFollow = null;
            UpdateTransformToExpectedForMovement();
        }
        else if (baseEvent is UIEvent_ScrubToPlaytime)
        {
            // Scrubbing re-poses the joint only while a simulated node is being followed.
            if (simNodeViewToFollow == null) { return; }
            UpdateTransformToExpectedForMovement();
        }
        else if (baseEvent is UIEvent_PhysicsNodesAdded nodesAdded)
        {
            // Any added node that belongs to this joint turns on the chain colouring; the loop
            // stops at the first match.
            foreach (PhysicsChainNode node in nodesAdded.nodes)
            {
                if (node.nodeJoint == part)
                {
                    highlight.highlighted = true;
                    SetChildOfSelectedRootChain();
                    break;
                }
            }
        }
        else if (baseEvent is UIEvent_PhysicsNodesRemoved nodesRemoved)
        {
            foreach (PhysicsChainNode node in nodesRemoved.nodes)
            {
                if (node.nodeJoint == part)
                {
                    highlight.highlighted = false;
                    UnSetChildOfSelectedRootChain();
                    break;
                }
            }
        }
        else if (baseEvent is UIEvent_PhysicsChainDestroyed)
        {
            // After a chain is destroyed, the colouring is cleared only if this joint no longer
            // has an associated node.
            if ((part as ArticulationJoint).associatedNode == null)
            {
                highlight.highlighted = false;
                UnSetChildOfSelectedRootChain();
            }
        }
        else if (baseEvent is UIEvent_PhysicsChainCreated chainCreated)
        {
            foreach (PhysicsChainNode node in chainCreated.chain.nodes)
            {
                if (node.nodeJoint == part)
                {
                    highlight.highlighted = true;
                    SetChildOfSelectedRootChain();
                    break;
                }
            }
        }
        else if (baseEvent is UIEvent_PhysicsNodesCenterOfMassUpdated comUpdated)
        {
            // Only a centre-of-mass update for this joint's own node moves the marker.
            if (articulationJoint.associatedNode == null || articulationJoint.associatedNode != comUpdated.node) { return; }

            viewModel.UpdateCenterOfMassPosition(articulationJoint.associatedNode.configuration.CenterOfMass);
        }
        else if (baseEvent is UIEvent_BeginSetTargetPose startPose)
        {
            // The joint counts as obscured when any animatable already in the pose lists it among
            // its driver's sibling animatables. Otherwise the handle is shown, and each offset
            // gizmo that exists is told it is setting a target pose.
            poseBeingEdited = startPose.targetPose;

            bool obscuredFromPose = false;

            foreach (IAnimatable key in poseBeingEdited.GetCurrentPose().Keys)
            {
                if (key.GetAnimatableDriver().GetAllSiblingAnimatables().Contains(articulationJoint))
                {
                    obscuredFromPose = true;
                    break;
                }
            }

            if (obscuredFromPose)
            {
                // The handle is left as it was; selection changes are ignored until the joint is
                // no longer obscured.
                obscuredDuringPoseEdit = true;
            }
            else
            {
                ShowHandle();
                UpdateJointHandleAxis();
                viewModel.HideHint();

                if (moveOffsetGizmo != null)
                {
                    (gizmosToTransformGizmo[moveOffsetGizmo.Gizmo] as JointOffsetGizmo).settingTargetPose = true;
                }

                if (rotateOffsetGizmo != null)
                {
                    (gizmosToTransformGizmo[rotateOffsetGizmo.Gizmo] as JointOffsetGizmo).settingTargetPose = true;
                }
            }
        }
        else if (baseEvent is UIEvent_EndSetTargetPose)
        {
            // Ending a pose edit always resets everything: the handle is hidden, the hint shown,
            // the gizmo flags cleared and the obscured flag dropped.
            poseBeingEdited = null;
            HideHandle();
            viewModel.ShowHint();

            if (moveOffsetGizmo != null)
            {
                (gizmosToTransformGizmo[moveOffsetGizmo.Gizmo] as JointOffsetGizmo).settingTargetPose = false;
            }

            if (rotateOffsetGizmo != null)
            {
                (gizmosToTransformGizmo[rotateOffsetGizmo.Gizmo] as JointOffsetGizmo).settingTargetPose = false;
            }

            obscuredDuringPoseEdit = false;
        }
        else if (baseEvent is UIEvent_PoseEligableJogBegan poseEligableJog)
        {
            if (obscuredDuringPoseEdit)
            {
                return;
            }

            // Each jog target is checked in turn. If its driver's siblings include this joint, the
            // handle is hidden and the joint marked obscured; that break leaves only the inner
            // loop. If its driver's animatable is this joint, the jog is this joint's own and
            // scanning stops. A jog by any other animatable re-poses this joint from its driver.
            bool weDidThisJog = false;
            foreach (IAnimatableDriverTarget target in poseEligableJog.targets)
            {
                foreach (IAnimatable siblingAnimatable in target.GetAnimatableDriver().GetAllSiblingAnimatables())
                {
                    if (siblingAnimatable == articulationJoint)
                    {
                        HideHandle();
                        viewModel.ShowHint();
                        obscuredDuringPoseEdit = true;
                        break;
                    }
                }

                if (target.GetAnimatableDriver().GetAnimatable() == articulationJoint)
                {
                    weDidThisJog = true;
                    break;
                }
            }

            if (!weDidThisJog)
            {
                UpdateTransformToExpectedForMovement();
            }
        }
        else if (baseEvent is UIEvent_TargetPoseAnimatablesRemoved)
        {
            // Only an obscured joint rechecks, this time using GetCurrentPose(true). Once no
            // remaining pose entry obscures it, the same handle setup as at pose start runs and
            // the flag clears.
            if (!obscuredDuringPoseEdit)
            {
                return;
            }

            bool obscuredFromPose = false;

            foreach (IAnimatable key in poseBeingEdited.GetCurrentPose(true).Keys)
            {
                if (key.GetAnimatableDriver().GetAllSiblingAnimatables().Contains(articulationJoint))
                {
                    obscuredFromPose = true;
                    break;
                }
            }

            if (!obscuredFromPose)
            {
                ShowHandle();
                UpdateJointHandleAxis();
                viewModel.HideHint();

                if (moveOffsetGizmo != null)
                {
                    (gizmosToTransformGizmo[moveOffsetGizmo.Gizmo] as JointOffsetGizmo).settingTargetPose = true;
                }

                if (rotateOffsetGizmo != null)
                {
                    (gizmosToTransformGizmo[rotateOffsetGizmo.Gizmo] as JointOffsetGizmo).settingTargetPose = true;
                }

                obscuredDuringPoseEdit = false;
            }
        }
        else if (baseEvent is UIEvent_ReadyToDrawBotAnimationClip
            || baseEvent is UIEvent_AnimationTrackCreated
            || baseEvent is UIEvent_AnimationMarkersRemoved
            || baseEvent is UIEvent_ShowControlMapConfiguration
            || baseEvent is UIEvent_ControlMapConfigurationCompleted
            || baseEvent is UIEvent_ControlMapEditingBegan
            || baseEvent is UIEvent_ControlMapEditingEnded)
        {
            // These clip, track, marker and control-map events only recompute animate-mode handle
            // visibility.
            UpdateHandleForAnimationMode();
        }
    }

    /// <summary>
    /// When following a simulated node, the world position and rotation are copied from its body.
    /// Otherwise the local position and rotation come from the driver's current target.
    /// </summary>
    protected virtual void UpdateTransformToExpectedForMovement()
    {
        if (simNodeViewToFollow != null)
        {
            transform.position = simNodeViewToFollow.body.transform.position;
            transform.rotation = simNodeViewToFollow.body.transform.rotation;
        }
        else
        {
            transform.localPosition = GetExpectedCurrentLocalPosition();
            transform.localRotation = GetExpectedCurrentLocalRotation();
        }
    }

    /// <summary>
    /// In animate mode or during pose editing, position axes get the move offset gizmo and rotation
    /// axes the rotate gizmo; any other axis gets null. In configure mode, Home uses the base class
    /// gizmo, and Minimum or Maximum use the offset gizmo for the axis, treating every non-position
    /// axis as a rotation. Each gizmo is created on first request and then reused.
    /// </summary>
    protected override RTG.Gizmo GetDesiredGizmo()
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate || poseBeingEdited != null)
        {
            switch (articulationJoint.axis)
            {
                case ArticulationJoint.AxisType.PosX:
                case ArticulationJoint.AxisType.PosY:
                case ArticulationJoint.AxisType.PosZ:
                    if(moveOffsetGizmo == null)
                        CreateMoveOffsetGizmo();
                    return moveOffsetGizmo.Gizmo;
                case ArticulationJoint.AxisType.RotX:
                case ArticulationJoint.AxisType.RotY:
                case ArticulationJoint.AxisType.RotZ:
                    if(rotateOffsetGizmo == null)
                        CreateRotateOffsetGizmo();
                    return rotateOffsetGizmo.Gizmo;
                default:
                    return null;
            }
        }
        else
        {
            if (selectedOffsetTarget == ArticulationJoint.OffsetType.Home)
            {
                return base.GetDesiredGizmo();
            }
 
            if (articulationJoint.axis == ArticulationJoint.AxisType.PosX
                || articulationJoint.axis == ArticulationJoint.AxisType.PosY
                || articulationJoint.axis == ArticulationJoint.AxisType.PosZ)
            {
                if (moveOffsetGizmo == null)
                    CreateMoveOffsetGizmo();
                return moveOffsetGizmo.Gizmo;
            }
            else
            {
                if(rotateOffsetGizmo == null)
                    CreateRotateOffsetGizmo();
                return rotateOffsetGizmo.Gizmo;
            }
        }
    }

    /// <summary>
    /// Builds a move gizmo with its plane sliders hidden and wraps it in a JointOffsetGizmo that
    /// edits this object's position in local space. The gizmo starts disabled. The closing
    /// UpdateJointHandleAxis call acts on whatever activeGizmo is at that moment.
    /// </summary>
    private void CreateMoveOffsetGizmo()
    {
        var gizmo = RTG.RTGizmosEngine.Get.CreateGizmo();

        moveOffsetGizmo = gizmo.AddBehaviour<RTG.MoveGizmo>();
        moveOffsetGizmo.LookAndFeel3D.SetDblSliderVisible(RTG.PlaneId.XY, false);
        moveOffsetGizmo.LookAndFeel3D.SetDblSliderVisible(RTG.PlaneId.YZ, false);
        moveOffsetGizmo.LookAndFeel3D.SetDblSliderVisible(RTG.PlaneId.ZX, false);
        moveOffsetGizmo.LookAndFeel3D.SetSliderLineType(RTG.GizmoLine3DType.Cylinder);
        moveOffsetGizmo.LookAndFeel3D.SetCylinderSliderRadius(0.2f);
        moveOffsetGizmo.LookAndFeel3D.SetSliderShadeMode(RTG.GizmoShadeMode.Lit);
        moveOffsetGizmo.LookAndFeel3D.SetSliderCapShadeMode(RTG.GizmoShadeMode.Lit);
        moveOffsetGizmo.Use2DModeEnableHotkey = false;


        JointOffsetGizmo newGizmo = moveOffsetGizmo.Gizmo.AddBehaviour<JointOffsetGizmo>();
        newGizmo.SetTargetObject(gameObject);
        newGizmo.joint = articulationJoint;

        newGizmo.SetTransformSpace(RTG.GizmoSpace.Local);
        newGizmo.SetTargetPivotObject(gameObject);

        newGizmo.SetTransformChannelFlags(RTG.ObjectTransformGizmo.Channels.Position);

        // Dictionary.Add throws on a duplicate key; GetDesiredGizmo creates this gizmo only while
        // the field is null.
        gizmosToTransformGizmo.Add(moveOffsetGizmo.Gizmo, newGizmo);

        moveOffsetGizmo.Gizmo.SetEnabled(false);
        enableHackGizmo = moveOffsetGizmo.Gizmo;
        // The drag begin and end handlers bracket each drag to build and register an undo command.
        moveOffsetGizmo.Gizmo.PostDragBegin += OnMoveOffsetDragBegin;
        moveOffsetGizmo.Gizmo.PostDragEnd += OnMoveOffsetDragEnd;

        allCreatedGizmos.Add(moveOffsetGizmo.Gizmo);
        UpdateJointHandleAxis();
    }

    /// <summary>
    /// Builds the rotate gizmo, scaled from part.Size.x, with a hover tolerance that grows with the
    /// part. For example, Size.x 2 gives scale 0.065 and hover eps 0.0325. The mid cap cannot be
    /// hovered and the camera-look ring is hidden. Unlike the move gizmo, UpdateJointHandleAxis is
    /// not called here.
    /// </summary>
    private void CreateRotateOffsetGizmo()
    {
        var gizmo = RTG.RTGizmosEngine.Get.CreateGizmo();

        rotateOffsetGizmo = gizmo.AddBehaviour<RTG.RotationGizmo>();
        rotateOffsetGizmo.LookAndFeel3D.SetScale(part.Size.x * ROTATION_SCALE_FACTOR);
        rotateOffsetGizmo.Settings3D.SetAxisTorusHoverEps(0.0065f * 2.5f * part.Size.x);

        rotateOffsetGizmo.LookAndFeel3D.SetAxisBorderType(RTG.GizmoCircle3DBorderType.CylindricalTorus);
        rotateOffsetGizmo.LookAndFeel3D.SetAxisCylTorusWidth(0.2f);
        rotateOffsetGizmo.LookAndFeel3D.SetAxisCylTorusHeight(0.2f);
        rotateOffsetGizmo.LookAndFeel3D.SetShadeMode(RTG.GizmoShadeMode.Lit);
        // Black mid cap with an alpha of 65/255, about 0.25.
        rotateOffsetGizmo.LookAndFeel3D.SetMidCapColor(new Color(0, 0, 0, (float)65 / 255f));
        rotateOffsetGizmo.LookAndFeel3D.SetUseZoomFactor(false);
        rotateOffsetGizmo.LookAndFeel3D.SetCamLookSliderVisible(false);
        rotateOffsetGizmo.LookAndFeel3D.SetMidCapBorderVisible(false);
        rotateOffsetGizmo.SetMidCapHoverable(false);

        JointOffsetGizmo newGizmo = rotateOffsetGizmo.Gizmo.AddBehaviour<JointOffsetGizmo>();
        newGizmo.SetTargetObject(gameObject);
        newGizmo.joint = articulationJoint;

        newGizmo.SetTransformSpace(RTG.GizmoSpace.Local);
        newGizmo.SetTargetPivotObject(gameObject);

        // Only the rotation channel is passed to the JointOffsetGizmo, just as the move gizmo
        // passes only position.
        newGizmo.SetTransformChannelFlags(RTG.ObjectTransformGizmo.Channels.Rotation);

        gizmosToTransformGizmo.Add(rotateOffsetGizmo.Gizmo, newGizmo);

        rotateOffsetGizmo.Gizmo.SetEnabled(false);
        enableHackGizmo = rotateOffsetGizmo.Gizmo;
        rotateOffsetGizmo.Gizmo.PostDragBegin += OnRotateOffsetDragBegin;
        rotateOffsetGizmo.Gizmo.PostDragEnd += OnRotateOffsetDragEnd;

        allCreatedGizmos.Add(rotateOffsetGizmo.Gizmo);
    }

    /// <summary>
    /// Starts the undo record for a move drag. In animate mode it wraps the keyframe at the
    /// selected frame of this joint's track if that keyframe is a MovementKeyframe. During pose
    /// editing it records the current target and whether the pose lacks an entry for this joint. In
    /// configure mode it records the old offsetMin or offsetMax; Home records nothing.
    /// </summary>
    private void OnMoveOffsetDragBegin(RTG.Gizmo gizmo, int handleId)
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(articulationJoint);
            if (track != null)
            {
                BotKeyframe keyframe = track.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);
                if (keyframe is MovementKeyframe)
                {
                    movementKeyframeEditedCommandState = new MovementKeyframeEditedCommandState(keyframe as MovementKeyframe);
                }
            }

            // When no MovementKeyframe exists at the selected frame, no new state is created here.
            if(movementKeyframeEditedCommandState != null)
                movementKeyframeEditedCommandState.Recapture();
        }
        else
        {
            if(poseBeingEdited != null)
            {
                poseAnimatableModifiedCommandState = new TargetPoseAnimatableModifiedCommandState(poseBeingEdited, articulationJoint, articulationJoint.GetAnimatableDriver().GetCurrentTarget(), poseBeingEdited.GetTargetForAnimatable(articulationJoint, true) == null);
            }
            else
            {
                if (selectedOffsetTarget != ArticulationJoint.OffsetType.Home)
                {
                    jointOffsetChangedCommandState = new JointOffsetChangedCommandState(articulationJoint, (selectedOffsetTarget == ArticulationJoint.OffsetType.Minimum) ? articulationJoint.offsetMin : articulationJoint.offsetMax, selectedOffsetTarget);
                
                }
            }
        }
    }

    /// <summary>
    /// Completes the record the begin handler made. A keyframe state is recaptured with its new
    /// values, a pose state gets the joint's new target, and an offset state gets the new offsetMin
    /// or offsetMax. Each is registered with StudioUndo and its field cleared.
    /// </summary>
    private void OnMoveOffsetDragEnd(RTG.Gizmo gizmo, int handleId)
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            if (movementKeyframeEditedCommandState != null)
            {
                movementKeyframeEditedCommandState.Recapture();
                StudioUndo.Instance.RegisterCommandState(movementKeyframeEditedCommandState);
                movementKeyframeEditedCommandState = null;
            }
        }
        else
        {
            if(poseBeingEdited != null && poseAnimatableModifiedCommandState != null)
            {
                poseAnimatableModifiedCommandState.newTarget = articulationJoint.GetAnimatableDriver().GetCurrentTarget();

                StudioUndo.Instance.RegisterCommandState(poseAnimatableModifiedCommandState);
                poseAnimatableModifiedCommandState = null;
            }
            else
            {
                if (selectedOffsetTarget != ArticulationJoint.OffsetType.Home)
                {
                    jointOffsetChangedCommandState.newValue = (selectedOffsetTarget == ArticulationJoint.OffsetType.Minimum) ? articulationJoint.offsetMin : articulationJoint.offsetMax;
                    StudioUndo.Instance.RegisterCommandState(jointOffsetChangedCommandState);
                    jointOffsetChangedCommandState = null;
                }
            }
        }
    }

    /// <summary>
    /// Mirrors OnMoveOffsetDragBegin for the rotate gizmo. The difference is that outside animate
    /// mode the offset record is created whenever the selected target is not Home, even while a
    /// pose is being edited.
    /// </summary>
    private void OnRotateOffsetDragBegin(RTG.Gizmo gizmo, int handleId)
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(articulationJoint);
            if (track != null)
            {
                BotKeyframe keyframe = track.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);
                if (keyframe is MovementKeyframe)
                {
                    movementKeyframeEditedCommandState = new MovementKeyframeEditedCommandState(keyframe as MovementKeyframe);
                }
            }

            if (movementKeyframeEditedCommandState != null)
                movementKeyframeEditedCommandState.Recapture();
        }
        else
        {
            if (poseBeingEdited != null)
            {
                poseAnimatableModifiedCommandState = new TargetPoseAnimatableModifiedCommandState(poseBeingEdited, articulationJoint, articulationJoint.GetAnimatableDriver().GetCurrentTarget(), poseBeingEdited.GetTargetForAnimatable(articulationJoint, true) == null);
            }

            if (selectedOffsetTarget != ArticulationJoint.OffsetType.Home)
            {
                jointOffsetChangedCommandState = new JointOffsetChangedCommandState(articulationJoint, (selectedOffsetTarget == ArticulationJoint.OffsetType.Minimum) ? articulationJoint.offsetMin : articulationJoint.offsetMax, selectedOffsetTarget);
            }
        }
    }

    /// <summary>
    /// Mirrors OnMoveOffsetDragEnd, except that the offset branch checks its command state for null
    /// instead of checking the selected target.
    /// </summary>
    private void OnRotateOffsetDragEnd(RTG.Gizmo gizmo, int handleId)
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            if (movementKeyframeEditedCommandState != null)
            {
                movementKeyframeEditedCommandState.Recapture();
                StudioUndo.Instance.RegisterCommandState(movementKeyframeEditedCommandState);
                movementKeyframeEditedCommandState = null;
            }
        }
        else
        {
            if (poseBeingEdited != null && poseAnimatableModifiedCommandState != null)
            {
                poseAnimatableModifiedCommandState.newTarget = articulationJoint.GetAnimatableDriver().GetCurrentTarget();

                StudioUndo.Instance.RegisterCommandState(poseAnimatableModifiedCommandState);
                poseAnimatableModifiedCommandState = null;
            }
            else
            {
                if (jointOffsetChangedCommandState != null)
                {
                    jointOffsetChangedCommandState.newValue = (selectedOffsetTarget == ArticulationJoint.OffsetType.Minimum) ? articulationJoint.offsetMin : articulationJoint.offsetMax;
                    StudioUndo.Instance.RegisterCommandState(jointOffsetChangedCommandState);
                    jointOffsetChangedCommandState = null;
                }
            }
        }
    }

    /// <summary>
    /// The order matters: the model axis first, then the collider shaped for the new axis, then the
    /// pose with the offset applied on the new axis, and finally the size-dependent updates.
    /// </summary>
    protected virtual void HandleAxisChange()
    {
        viewModel.SetAxis(articulationJoint.axis);
        boxCollider.size = GetColliderSize();
        boxCollider.center = GetColliderCenter();
        UpdateTransformToExpectedForMovement();
        UpdateViewSize();
    }

    /// <summary>
    /// The box is elongated along a position axis (0.3 against 0.2) or flattened across a rotation
    /// axis (0.1 against 0.4), all scaled by part.Size.x. Example: RotX with Size.x 2 gives (0.2,
    /// 0.8, 0.8).
    /// </summary>
    private Vector3 GetColliderSize()
    {
        float sizeMultiplier = part.Size.x;

        switch (articulationJoint.axis)
        {
            case ArticulationJoint.AxisType.PosX:
                return new Vector3(0.3f * sizeMultiplier, 0.2f * sizeMultiplier, 0.2f * sizeMultiplier);
            case ArticulationJoint.AxisType.PosY:
                return new Vector3(0.2f * sizeMultiplier, 0.3f * sizeMultiplier, 0.2f * sizeMultiplier);
            case ArticulationJoint.AxisType.PosZ:
                return new Vector3(0.2f * sizeMultiplier, 0.2f * sizeMultiplier, 0.3f * sizeMultiplier);
            case ArticulationJoint.AxisType.RotX:
                return new Vector3(0.1f * sizeMultiplier, 0.4f * sizeMultiplier, 0.4f * sizeMultiplier);
            case ArticulationJoint.AxisType.RotY:
                return new Vector3(0.4f * sizeMultiplier, 0.1f * sizeMultiplier, 0.4f * sizeMultiplier);
            case ArticulationJoint.AxisType.RotZ:
                return new Vector3(0.4f * sizeMultiplier, 0.4f * sizeMultiplier, 0.1f * sizeMultiplier);
            default:
                return Vector3.zero;
        }
    }

    /// <summary>
    /// Position axes shift the box 0.06 × Size.x toward the positive axis; for example, PosY with
    /// Size.x 2 gives (0, 0.12, 0). Rotation axes keep it centred.
    /// </summary>
    private Vector3 GetColliderCenter()
    {
        float sizeMultiplier = part.Size.x;

        switch (articulationJoint.axis)
        {
            case ArticulationJoint.AxisType.PosX:
                return new Vector3(0.06f * sizeMultiplier, 0f, 0f);
            case ArticulationJoint.AxisType.PosY:
                return new Vector3(0, 0.06f * sizeMultiplier, 0);
            case ArticulationJoint.AxisType.PosZ:
                return new Vector3(0, 0, 0.06f * sizeMultiplier);
            case ArticulationJoint.AxisType.RotX:
            case ArticulationJoint.AxisType.RotY:
            case ArticulationJoint.AxisType.RotZ:
                return Vector3.zero;
            default:
                return Vector3.zero;
        }
    }

    /// <summary>
    /// Shows only the slider pair (both signs, with caps) or the rotation ring for the joint's
    /// axis, with indices 0, 1 and 2 matching X, Y and Z. Returns early when there is no active
    /// gizmo or it lacks the kind the axis needs, such as an active rotate gizmo on a position
    /// axis.
    /// </summary>
    private void UpdateJointHandleAxis()
    {
        if (activeGizmo == null) { return; }

        switch (articulationJoint.axis)
        {
            case ArticulationJoint.AxisType.PosX:
                if (activeGizmo.MoveGizmo == null) { return; }

                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(0, RTG.AxisSign.Positive, true);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(0, RTG.AxisSign.Negative, true);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(0, RTG.AxisSign.Negative, true);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(0, RTG.AxisSign.Positive, true);

                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(1, RTG.AxisSign.Positive, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(1, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(1, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(1, RTG.AxisSign.Positive, false);

                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(2, RTG.AxisSign.Positive, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(2, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(2, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(2, RTG.AxisSign.Positive, false);
                break;
            case ArticulationJoint.AxisType.PosY:
                if (activeGizmo.MoveGizmo == null) { return; }

                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(0, RTG.AxisSign.Positive, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(0, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(0, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(0, RTG.AxisSign.Positive, false);

                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(1, RTG.AxisSign.Positive, true);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(1, RTG.AxisSign.Negative, true);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(1, RTG.AxisSign.Negative, true);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(1, RTG.AxisSign.Positive, true);

                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(2, RTG.AxisSign.Positive, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(2, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(2, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(2, RTG.AxisSign.Positive, false);
                break;
            case ArticulationJoint.AxisType.PosZ:
                if (activeGizmo.MoveGizmo == null) { return; }

                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(0, RTG.AxisSign.Positive, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(0, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(0, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(0, RTG.AxisSign.Positive, false);

                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(1, RTG.AxisSign.Positive, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(1, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(1, RTG.AxisSign.Negative, false);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(1, RTG.AxisSign.Positive, false);

                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(2, RTG.AxisSign.Positive, true);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderVisible(2, RTG.AxisSign.Negative, true);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(2, RTG.AxisSign.Negative, true);
                activeGizmo.MoveGizmo.LookAndFeel3D.SetSliderCapVisible(2, RTG.AxisSign.Positive, true);
                break;
            case ArticulationJoint.AxisType.RotX:
                if (activeGizmo.RotationGizmo == null) { return; }

                activeGizmo.RotationGizmo.LookAndFeel3D.SetAxisVisible(0, true);
                activeGizmo.RotationGizmo.LookAndFeel3D.SetAxisVisible(1, false);
                activeGizmo.RotationGizmo.LookAndFeel3D.SetAxisVisible(2, false);
                break;
            case ArticulationJoint.AxisType.RotY:
                if (activeGizmo.RotationGizmo == null) { return; }

                activeGizmo.RotationGizmo.LookAndFeel3D.SetAxisVisible(0, false);
                activeGizmo.RotationGizmo.LookAndFeel3D.SetAxisVisible(1, true);
                activeGizmo.RotationGizmo.LookAndFeel3D.SetAxisVisible(2, false);
                break;
            case ArticulationJoint.AxisType.RotZ:
                if (activeGizmo.RotationGizmo == null) { return; }

                activeGizmo.RotationGizmo.LookAndFeel3D.SetAxisVisible(0, false);
                activeGizmo.RotationGizmo.LookAndFeel3D.SetAxisVisible(1, false);
                activeGizmo.RotationGizmo.LookAndFeel3D.SetAxisVisible(2, true);
                break;
        }
    }

    public override void UpdateColor()
    {
        // part.Color sets both the see-through tint and each renderer's _Color, before the base
        // handling runs.
        highlight.seeThroughTintColor = part.Color;

        foreach (MeshRenderer renderer in meshRenderers)
        {
            // Setting the colour through renderer.material gives each renderer its own material
            // instance.
            renderer.material.SetColor("_Color", part.Color);
        }

        base.UpdateColor();
    }

    public override void SetLayer()
    {
        // Uses the priority layer when ShouldBeVisible is true and the invisible layer otherwise,
        // replacing the fixed layer set in Configure.
        if (ShouldBeVisible())
        {
            gameObject.layer = partSerializationDepot.priorityLayer;
        }
        else
        {
            gameObject.layer = partSerializationDepot.invisibleLayer;
        }
    }

    public override void SetValidIndicatable()
    {
        base.SetValidIndicatable();
        // While the part is shown as a valid or invalid indication, the gizmo is disabled;
        // ClearIndicatable enables it again.
        if (activeGizmo != null)
        {
            activeGizmo.SetEnabled(false);
        }
    }

    public override void SetInvalidIndicatable()
    {
        base.SetInvalidIndicatable();
        if (activeGizmo != null)
        {
            activeGizmo.SetEnabled(false);
        }
    }

    public override void ClearIndicatable(bool isIndicated)
    {
        base.ClearIndicatable(isIndicated);

        // Restores the see-through mode that Configure set, then re-enables the active gizmo.
        highlight.seeThrough = SeeThroughMode.AlwaysWhenOccluded;
        highlight.UpdateMaterialProperties();

        if (activeGizmo != null)
        {
            activeGizmo.SetEnabled(true);
        }
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        // Keeps the collider, the model and the rotate gizmo in step with part.Size.x; the move
        // gizmo is not rescaled here.
        boxCollider.size = GetColliderSize();
        boxCollider.center = GetColliderCenter();

        viewModel.UpdateSize(part.Size.x);
        if (rotateOffsetGizmo != null)
        {
            rotateOffsetGizmo.LookAndFeel3D.SetScale(part.Size.x * ROTATION_SCALE_FACTOR);
            rotateOffsetGizmo.Settings3D.SetAxisTorusHoverEps(0.0065f * 2.5f * part.Size.x);
        }
    }

    public override float GetZoomScale()
    {
        // The zoom scale is half the size; for example, Size.x 2 gives 1.
        return 0.5f * part.Size.x;
    }

    public void SetSimNodeToFollow(PhysicsChainNodeView nodeView)
    {
        // Switches the joint to follow a simulated node and snaps to it at once;
        // ClearSimNodeToFollow returns it to the driven pose.
        simNodeViewToFollow = nodeView;
        UpdateTransformToExpectedForMovement();
    }

    public void ClearSimNodeToFollow()
    {
        simNodeViewToFollow = null;
        UpdateTransformToExpectedForMovement();
    }

    private void SetChildOfSelectedRootChain()
    {
        // Chain-member look: a full, unblended overlay, with the overlay and outline in the same
        // colour.
        highlight.overlayColor = new Color(0.003921569f, 0.796078444f, 1f);
        highlight.overlayBlending = 0;
        highlight.overlay = 1;
        highlight.outlineColor = new Color(0.003921569f, 0.796078444f, 1f);
    }

    private void UnSetChildOfSelectedRootChain()
    {
        // Default look: a partial white overlay (0.368) with blending, and an outline that is
        // part.Color moved a quarter of the way toward white.
        highlight.overlayColor = Color.white;
        highlight.overlayBlending = 1;
        highlight.overlay = 0.368f;
        highlight.outlineColor = Color.Lerp(part.Color, Color.white, 0.25f);
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();

        // The centre-of-mass marker appears only for joints in an Advanced chain;
        // SetViewUnselected hides it in every case.
        if (articulationJoint.associatedNode != null && articulationJoint.associatedNode.parentChain.configType == PhysicsChain.ConfigType.Advanced)
        {
            viewModel.ShowCenterOfMass(articulationJoint.associatedNode.configuration.CenterOfMass);
        }
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();

        viewModel.HideCenterOfMass();
    }

    /// <summary>
    /// Joints stay selectable in animate mode, where dragging their gizmo edits the keyframe at the
    /// selected frame.
    /// </summary>
    public override bool CanBeSelectedWhileAnimating() { return true; }
}
