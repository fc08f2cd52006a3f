/*
 * Shows one articulation part in the Unity scene. Configure binds the view to its Part, loads the
 * outline highlight, registers the view with the part selection set and applies the part's home
 * pose one frame later. Visibility follows the part and all of its ancestors, and switches the
 * model, the colliders and the layer together. Selection and tool events choose which move, rotate
 * or scale gizmo is shown; each kind is created once on first use. Each drag records start states
 * for the part and its children, and these become one undoable command when the drag ends.
 */
using DG.Tweening;
using System.Collections.Generic;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using RTG;
using System.Linq;
using HighlightPlus;
using JalveVio.Core.Utility;
using JalveVio.Bottango.UI;

namespace JalveVio.Bottango.ArticulationView
{
    /// <summary>
    /// MonoBehaviour bound to a single Part; most members are virtual so derived views such as
    /// StructureView can change sizing, zoom, colour and visibility behaviour.
    /// </summary>
    public class PartView : MonoBehaviour, IEventResponder, ISelectableView, IIndicatableView
    {
        /// <summary>
        /// Holds the result of the last SetVisible or SetNotVisible call; it is not recomputed from
        /// the part, so it only changes when one of those runs.
        /// </summary>
        public bool visibleInScene = true;

        /// <summary>
        /// Renderers whose material colour is tinted during indication; when this list is empty
        /// every indication method returns without doing anything.
        /// </summary>
        protected List<MeshRenderer> meshRenderers = new List<MeshRenderer>();

        /// <summary>
        /// Looping tweens started by SetValidIndicatable; ClearIndicatable kills them and replaces
        /// the list with a new empty one.
        /// </summary>
        protected List<Tweener> indicatableTweeners = new List<Tweener>();
        /// <summary>
        /// Each renderer's material colour, recorded the first time an indication starts and kept
        /// for the view's lifetime, so later tweens return to the untinted colour rather than a
        /// half-tinted one.
        /// </summary>
        private Dictionary<MeshRenderer, Color> originalColors = new Dictionary<MeshRenderer, Color>();
        protected Material mat;
        /// <summary>
        /// Set by Configure; most methods dereference it, so Configure must run before visibility,
        /// colour, gizmo or drag calls.
        /// </summary>
        public Part part { get; protected set; }
        public List<Collider> partColliders { get; protected set; }
        public GameObject modelParent { get; protected set; }
        /// <summary>
        /// Component on this same GameObject that supplies the model parent, material, highlight
        /// profile and both layers; Awake reads it without a null check, so it must be present.
        /// </summary>
        protected PartSerializationDepot partSerializationDepot;
        /// <summary>
        /// True from SetValidIndicatable until ClearIndicatable; Update checks it each frame.
        /// </summary>
        protected bool indicationInProgress = false;
        /// <summary>
        /// Changed only by SetViewSelected and SetViewUnselected; it decides whether selection and
        /// tool events show or hide a gizmo for this view.
        /// </summary>
        protected bool isSelected = false;

        /// <summary>
        /// Every gizmo GetDesiredGizmo has created, kept so OnDestroy can disable and deregister
        /// each one from the gizmo engine.
        /// </summary>
        protected List<Gizmo> allCreatedGizmos = new List<Gizmo>();
        /// <summary>
        /// Maps each created gizmo to the PartTransformGizmo behaviour added to it, used to refresh
        /// its position, change transform space and block drag starts.
        /// </summary>
        protected Dictionary<Gizmo, ObjectTransformGizmo> gizmosToTransformGizmo = new Dictionary<Gizmo, ObjectTransformGizmo>();
        /// <summary>
        /// The gizmo currently enabled, or null when no handle is shown; when set it is always a
        /// key of gizmosToTransformGizmo.
        /// </summary>
        protected Gizmo activeGizmo = null;
        /// <summary>
        /// Created on the first request for the Move tool and reused afterwards; the rotate and
        /// scale fields below follow the same rule.
        /// </summary>
        protected MoveGizmo moveGizmo = null;
        protected RotationGizmo rotateGizmo = null;
        protected ScaleGizmo scaleGizmo = null;
        /// <summary>
        /// A just-created gizmo that was left disabled at creation; LateUpdate enables it and
        /// clears this field, so it fires once.
        /// </summary>
        protected Gizmo enableHackGizmo = null;

        /// <summary>
        /// Start states captured in OnDragBegin: index 0 is this part, then child i sits at index i
        /// + 1; FinishDragCommand fills ending values by the same indices.
        /// </summary>
        protected List<PartHomePositionCommandState> handleDragPositionStates;
        protected List<PartHomeRotationCommandState> handleDragRotationStates;
        protected List<SizeCommandState> handleDragScaleStates;

        /// <summary>
        /// Outline effect fetched in Configure; selection, projection and indication code use it
        /// without a null check, so they assume Configure has run.
        /// </summary>
        protected HighlightEffect highlight;

        /// <summary>
        /// Caches depot data and subscribes to events and to selection changes; OnDestroy removes
        /// both subscriptions.
        /// </summary>
        protected virtual void Awake()
        {
            partSerializationDepot = gameObject.GetComponent<PartSerializationDepot>();
            modelParent = partSerializationDepot.modelParent;
            mat = partSerializationDepot.mat;

            // Paired with the call that passes false in OnDestroy.
            EventsManager.Instance.RegisterResponder(this, true);
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
        }

        protected virtual void OnDestroy()
        {
            // Each manager is checked for null before use, so teardown continues even when that
            // manager no longer exists.
            if (EventsManager.Instance != null) {
                EventsManager.Instance.RegisterResponder(this, false);
            }

            if (StudioSelectionManager.Instance != null) {
                StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
            }

            //destroy gizmos
            foreach (Gizmo gizmo in allCreatedGizmos)
            {
                // The gizmo is disabled first, before and independent of deregistration, which is
                // skipped when the gizmo engine is null.
                gizmo.SetEnabled(false);
                if (MonoSingleton<RTGizmosEngine>.Get != null)
                    MonoSingleton<RTGizmosEngine>.Get.DeregisterGizmo(gizmo);
            }

            if (StudioSelectionManager.Instance != null) {
                // Uses part as the key, matching the registration made in Configure.
                StudioSelectionManager.Instance.PartSelectionSet.DeregisterSelectableView(part, this);
            }
        }

        /// <summary>
        /// Must follow Awake because it reads partSerializationDepot. The highlight is loaded
        /// before UpdateColor runs, since UpdateColor skips the outline while highlight is null.
        /// </summary>
        public virtual void Configure(PartSpawnArguments arguments)
        {
            part = arguments.part;

            highlight = gameObject.GetComponent<HighlightEffect>();
            highlight.ProfileLoad(partSerializationDepot.highlightProfile);
            // Set after ProfileLoad so the loaded profile's value is replaced.
            highlight.outlineDownsampling = 1;
            UpdateColor();

            gameObject.name = part.Name;

            SetLayer();

            // Registers the view under its part; OnDestroy deregisters it with the same part.
            StudioSelectionManager.Instance.PartSelectionSet.RegisterSelectableView(part, this);

            UpdateVisibility();

            // The home pose is applied one frame later, so until then the transform keeps whatever
            // values it had when Configure ran.
            DelayedCallManager.Instance.NextFrameCall(()=> {
                ResetViewTransformToHomeTransform();
            });
            
        }

        /// <summary>
        /// A part is visible only if it and every ancestor are visible; for example a visible part
        /// under a hidden grandparent returns false. The check stops at the first hidden part.
        /// </summary>
        public virtual bool ShouldBeVisible() {
            if (!part.Visible) {
                return false;
            }

            foreach (Part parentPart in PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(part)) {
                if (!parentPart.Visible) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recomputes visibility from the part hierarchy, then moves the object to the matching
        /// layer; SetLayer calls ShouldBeVisible again, so both reflect the same state.
        /// </summary>
        public virtual void UpdateVisibility()
        {
            if (ShouldBeVisible()) {
                SetVisible();
            }
            else {
                SetNotVisible();
            }
            SetLayer();
        }

        /// <summary>
        /// Colliders are turned off along with the model, so a hidden part no longer takes physics
        /// or raycast hits; partColliders may be null, and then only the model is hidden.
        /// </summary>
        public virtual void SetNotVisible() {
            modelParent.gameObject.SetActive(false);
            visibleInScene = false;
            if (partColliders is not null) {
                foreach (Collider collider in partColliders) {
                    collider.enabled = false;
                }
            }
        }

        public virtual void SetVisible() {
            modelParent.gameObject.SetActive(true);
            visibleInScene = true;
            if (partColliders is not null) {
                foreach (Collider collider in partColliders) {
                    collider.enabled = true;
                }
            }
        }

        /// <summary>
        /// Base parts report that their size cannot change; StructureView overrides this to return
        /// true.
        /// </summary>
        protected virtual bool CanChangeSize()
        {
            return false;
        }

        /// <summary>
        /// The hierarchy event is sent even when part is null; only the renaming is skipped.
        /// </summary>
        public void UpdateName()
        {
            if (part != null) {
                gameObject.name = part.Name;
            }
            EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(part));
        }

        /// <summary>
        /// The outline colour is the part colour moved a quarter of the way to white; for example
        /// red (1,0,0) becomes (1,0.25,0.25). UpdateMaterialProperties applies the new value.
        /// </summary>
        public virtual void UpdateColor()
        {
            
            if (highlight != null) {
                highlight.outlineColor = Color.Lerp(part.Color, Color.white, 0.25f);
                highlight.UpdateMaterialProperties();
            }
        }

        /// <summary>
        /// Number of scale axes that UpdateScaleGizmoAxis shows; the base default shows all three.
        /// </summary>
        public virtual int GetNumberOfSizeFields() {
            return 3;
        }

        /// <summary>
        /// Empty in the base view; derived views override it.
        /// </summary>
        public virtual void UpdateViewSize() {
        }

        /// <summary>
        /// Fixed default of 0.5; StructureView returns its largest size component instead.
        /// </summary>
        public virtual float GetZoomScale() {
            return 0.5f;
        }

        protected virtual void Update()
        {
            if (indicationInProgress) {
                if (meshRenderers.Count == 0) {
                    return;
                }
                Color matColor = meshRenderers[0].material.color;
                matColor.a = 0.25f;

            }
            // Rechecked every frame: while either Alt key is held the active gizmo cannot begin a
            // drag, and releasing Alt allows drags again.
            if (activeGizmo != null) {
                gizmosToTransformGizmo[activeGizmo].SetCanBeginDrag(!Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt));
            }
        }

        /// <summary>
        /// Completes the delayed enable of a gizmo created in GetDesiredGizmo, then clears the
        /// field so this runs only once per created gizmo.
        /// </summary>
        protected virtual void LateUpdate() {
            if (enableHackGizmo != null) {
                enableHackGizmo.SetEnabled(true);
                enableHackGizmo = null;
            }
        }

        /// <summary>
        /// Copies the part's home local pose onto this transform and refreshes the active handle so
        /// it stays on the moved object.
        /// </summary>
        public void ResetViewTransformToHomeTransform() {
            transform.localPosition = part.HomeLocalPosition;
            transform.localRotation = part.HomeLocalRotation;
            
            if (activeGizmo != null) {
                gizmosToTransformGizmo[activeGizmo].RefreshPositionAndRotation();
            }
        }

        /// <summary>
        /// Each event type has its own branch that returns, so at most one branch runs for any
        /// event.
        /// </summary>
        public virtual void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_ToolChanged) {
                // As in OnSelectionChanged, the handle appears only when this part is the single
                // selected item.
                if (isSelected && StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count == 1) {
                    ShowHandle();
                }
                
                return;
            }

            if (baseEvent is UIEvent_SpaceChanged) {
                // Every created gizmo follows the new space, not only the active one, so a gizmo
                // shown later already matches.
                foreach (Gizmo gizmo in gizmosToTransformGizmo.Keys) {
                    gizmosToTransformGizmo[gizmo].SetTransformSpace(ToolsManager.Instance.GetActiveSpace());
                }
                return;
            }

            if (baseEvent is UIEvent_MultiSelectBegin) {
                if (isSelected) {
                    // The handle is hidden when a multi-select begins; this branch never shows it
                    // again.
                    HideHandle();
                }
                return;
            }

            if (baseEvent is UIEvent_CameraProjectionChanged cameraProjectionChanged) {
                // CustomModel parts keep their outline width. Other parts get a wider outline in
                // orthographic view (1.5) than in perspective (0.35).
                if (part is CustomModel) {
                    return;
                }
                if (cameraProjectionChanged.orthographic) {
                    highlight.outlineWidth = 1.5f;
                }
                else {
                    highlight.outlineWidth = 0.35f;
                }
                highlight.UpdateMaterialProperties();
                return;
            }

            if (baseEvent is UIEvent_PartReparented partReparented) {
                // Reparenting this part or any ancestor can change which ancestors are hidden, so
                // visibility is recomputed.
                if (partReparented.part == part || PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(part).Contains(partReparented.part)) {
                    UpdateVisibility();
                }
                return;
            }

            if (baseEvent is UIEvent_PartVisibilityChanged visibilityChanged) {
                if (visibilityChanged.part == part || PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(part).Contains(visibilityChanged.part)) {
                    UpdateVisibility();
                }
                return;
            }

            if (baseEvent is UIEvent_UndoStackChanged undoStackChanged) {
                // Only stack changes other than Added are handled. A command state may wrap
                // several visibility commands, and each one that targets this part or an ancestor
                // triggers UpdateVisibility, so it can run more than once per event.
                if (StudioUndo.CommandStateIsOrContainsType<PartVisibilityChangedCommandState>(undoStackChanged.commandState)
                    && undoStackChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added) {

                    var visibleCommands = StudioUndo.GetCommandStates<PartVisibilityChangedCommandState>(undoStackChanged.commandState);
                    foreach (var cmd in visibleCommands) {
                        if (cmd.target == part || PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(part).Contains(cmd.target) ) {
                            UpdateVisibility();
                        }
                    }
                }
                return;
            }

            if (baseEvent is UIEvent_BeginSetTargetPose beginSetTargetPose) {
                // While a target pose is being edited, OnSelectionChanged leaves the handle as it
                // is.
                poseBeingEdited = beginSetTargetPose.targetPose;
                return;
            }
            if (baseEvent is UIEvent_EndSetTargetPose) {
                poseBeingEdited = null;
                return;
            }
        }

        /// <summary>
        /// Non-null between the begin and end target pose events; set only in HandleEvent.
        /// </summary>
        protected TargetPose poseBeingEdited = null;

        public virtual void SetViewSelected()
        {
            highlight.SetHighlighted(true);
            isSelected = true;
        }

        public virtual void SetViewUnselected()
        {
            highlight.SetHighlighted(false);
            isSelected = false;
        }

        /// <summary>
        /// Shows a handle only when this view is selected and is the only item selected; for
        /// example, selecting two parts hides both handles. Does nothing at all while a pose is
        /// being edited.
        /// </summary>
        protected virtual void OnSelectionChanged(List<ISelectable> selectedItems,
                                                  List<ISelectable> newlySelected,
                                                  List<ISelectable> unselected) {

            if (poseBeingEdited != null) {
                return;
            }

            if (isSelected) {
                if (selectedItems.Count > 1) {
                    HideHandle();
                }
                else {
                    ShowHandle();
                }
            }
            else {
                HideHandle();
            }
        }

        /// <summary>
        /// Switches to the gizmo for the active tool. The old gizmo is disabled only when it
        /// differs from the new one, and the new one is enabled and moved to the object. The View
        /// tool yields null, so no handle is shown. Scale axes are refreshed on each show so they
        /// match the current size field count.
        /// </summary>
        protected virtual void ShowHandle()
        {
            Gizmo desiredGizmo = GetDesiredGizmo();

            if (activeGizmo != desiredGizmo) {
                if (activeGizmo != null) {
                    activeGizmo.SetEnabled(false);
                }
            }

            if (desiredGizmo != null) {
                desiredGizmo.SetEnabled(true);
                gizmosToTransformGizmo[desiredGizmo].RefreshPositionAndRotation();
            }
            activeGizmo = desiredGizmo;

            if (scaleGizmo != null && activeGizmo == scaleGizmo.Gizmo) {
                UpdateScaleGizmoAxis();
            }
        }

        /// <summary>
        /// Creates one gizmo per tool on first request and returns the same one afterwards; View
        /// and any other tool return null. Each new gizmo gets a PartTransformGizmo that targets
        /// and pivots on this object, is limited to one channel and is hooked to the drag
        /// callbacks.
        /// </summary>
        protected virtual Gizmo GetDesiredGizmo()
        {
            switch (ToolsManager.Instance.activeTool) {
                case ToolsManager.Tool.View:
                    return null;
                case ToolsManager.Tool.Move:
                    if (moveGizmo == null) {
                        moveGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateMoveGizmo();
                        PartTransformGizmo partTransformGizmo = moveGizmo.Gizmo.AddBehaviour<PartTransformGizmo>();
                        partTransformGizmo.SetTargetObject(gameObject);
                        partTransformGizmo.SetTransformSpace(ToolsManager.Instance.GetActiveSpace());
                        partTransformGizmo.SetTargetPivotObject(gameObject);
                        partTransformGizmo.SetTransformChannelFlags(ObjectTransformGizmo.Channels.Position);
                        gizmosToTransformGizmo.Add(moveGizmo.Gizmo, partTransformGizmo);

                        // Created disabled and handed to enableHackGizmo, so LateUpdate enables
                        // it.
                        moveGizmo.Gizmo.SetEnabled(false);

                        enableHackGizmo = moveGizmo.Gizmo;

                        // All three gizmos share OnDragBegin; only the end handler differs, and it
                        // only sets the undo command's name.
                        moveGizmo.Gizmo.PostDragBegin += OnDragBegin;
                        moveGizmo.Gizmo.PostDragEnd += OnMoveDragEnd;

                        allCreatedGizmos.Add(moveGizmo.Gizmo);

                    }
                    return moveGizmo.Gizmo;
                case ToolsManager.Tool.Rotate:
                    if (rotateGizmo == null) {
                        rotateGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateRotationGizmo();
                        PartTransformGizmo partTransformGizmo = rotateGizmo.Gizmo.AddBehaviour<PartTransformGizmo>();
                        partTransformGizmo.SetTargetObject(gameObject);
                        partTransformGizmo.SetTransformSpace(ToolsManager.Instance.GetActiveSpace());
                        partTransformGizmo.SetTargetPivotObject(gameObject);
                        partTransformGizmo.SetTransformChannelFlags(ObjectTransformGizmo.Channels.Rotation);
                        gizmosToTransformGizmo.Add(rotateGizmo.Gizmo, partTransformGizmo);

                        rotateGizmo.Gizmo.SetEnabled(false);

                        enableHackGizmo = rotateGizmo.Gizmo;

                        rotateGizmo.Gizmo.PostDragBegin += OnDragBegin;
                        rotateGizmo.Gizmo.PostDragEnd += OnRotateDragEnd;

                        allCreatedGizmos.Add(rotateGizmo.Gizmo);
                    }
                    return rotateGizmo.Gizmo;
                case ToolsManager.Tool.Scale:
                    if (scaleGizmo == null) {

                        scaleGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateScaleGizmo();
                        PartTransformGizmo partTransformGizmo = scaleGizmo.Gizmo.AddBehaviour<PartTransformGizmo>();
                        partTransformGizmo.SetTargetObject(gameObject);
                        partTransformGizmo.SetTransformSpace(ToolsManager.Instance.GetActiveSpace());
                        partTransformGizmo.SetTargetPivotObject(gameObject);
                        partTransformGizmo.SetTransformChannelFlags(ObjectTransformGizmo.Channels.Scale);
                        gizmosToTransformGizmo.Add(scaleGizmo.Gizmo, partTransformGizmo);

                        scaleGizmo.Gizmo.SetEnabled(false);

                        enableHackGizmo = scaleGizmo.Gizmo;

                        scaleGizmo.Gizmo.PostDragBegin += OnDragBegin;
                        scaleGizmo.Gizmo.PostDragEnd += OnScaleDragEnd;

                        // Axes are set at creation as well as in ShowHandle.
                        UpdateScaleGizmoAxis();

                        allCreatedGizmos.Add(scaleGizmo.Gizmo);
                    }
                    return scaleGizmo.Gizmo;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shows the positive slider and cap for the first N axes, where N comes from
        /// GetNumberOfSizeFields: 0 shows none, 1 shows axis 0, 2 shows axes 0 and 1, and 3 shows
        /// all three. Any other count leaves the sliders as they are. scaleGizmo must already
        /// exist.
        /// </summary>
        protected void UpdateScaleGizmoAxis() {
            int modelNumberOfSizeFields = GetNumberOfSizeFields();
            switch (modelNumberOfSizeFields) {
                case 0:
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(0, AxisSign.Positive, false);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(0, AxisSign.Positive, false);
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(1, AxisSign.Positive, false);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(1, AxisSign.Positive, false);
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(2, AxisSign.Positive, false);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(2, AxisSign.Positive, false);
                    break;
                case 1:
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(0, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(0, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(1, AxisSign.Positive, false);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(1, AxisSign.Positive, false);
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(2, AxisSign.Positive, false);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(2, AxisSign.Positive, false);
                    break;
                case 2:
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(0, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(0, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(1, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(1, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(2, AxisSign.Positive, false);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(2, AxisSign.Positive, false);
                    break;
                case 3:
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(0, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(0, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(1, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(1, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderVisible(2, AxisSign.Positive, true);
                    scaleGizmo.LookAndFeel3D.SetSliderCapVisible(2, AxisSign.Positive, true);
                    break;
            }
        }

        /// <summary>
        /// Takes a snapshot of position, rotation and size for this part and every child part, one
        /// list per kind with the same order. All three kinds are recorded whatever the gizmo is,
        /// so one handler serves every tool.
        /// </summary>
        protected void OnDragBegin(Gizmo gizmo, int handleId)
        {
            handleDragRotationStates = new List<PartHomeRotationCommandState>();
            handleDragPositionStates = new List<PartHomePositionCommandState>();
            handleDragScaleStates = new List<SizeCommandState>();

            handleDragRotationStates.Add(new PartHomeRotationCommandState(part));
            handleDragPositionStates.Add(new PartHomePositionCommandState(part));
            handleDragScaleStates.Add(new SizeCommandState(part));

            List<Part> subParts = PartDepot.Instance.GetAllChildParts(part);
            for (int i = 0; i < subParts.Count; i++) {
                handleDragRotationStates.Add(new PartHomeRotationCommandState(subParts[i]));
                handleDragPositionStates.Add(new PartHomePositionCommandState(subParts[i]));
                handleDragScaleStates.Add(new SizeCommandState(subParts[i]));
            }
        }

        protected void OnRotateDragEnd(Gizmo gizmo, int handleId)
        {
            FinishDragCommand("Part Rotated");
        }

        protected void OnMoveDragEnd(Gizmo gizmo, int handleId)
        {
            FinishDragCommand("Part Moved");
        }

        protected void OnScaleDragEnd(Gizmo gizmo, int handleId)
        {
            FinishDragCommand("Part Size Changed");
        }

        /// <summary>
        /// Fills in each snapshot's ending value from the parts' current state and registers all of
        /// them as one undo command. GetAllChildParts must return the same parts in the same order
        /// as at drag start; with two children, entries 1 and 2 of each list receive child 0 and
        /// child 1. The combined list holds positions, then rotations, then sizes.
        /// </summary>
        private void FinishDragCommand(string commandName)
        {
            handleDragRotationStates[0].endingRotation = part.HomeLocalRotation;
            handleDragPositionStates[0].endingPosition = part.HomeLocalPosition;
            handleDragScaleStates[0].endingSize = part.Size;

            List<Part> subParts = PartDepot.Instance.GetAllChildParts(part);
            for (int i = 0; i < subParts.Count; i++) {
                handleDragRotationStates[i + 1].endingRotation = subParts[i].HomeLocalRotation;
                handleDragPositionStates[i + 1].endingPosition = subParts[i].HomeLocalPosition;
                handleDragScaleStates[i + 1].endingSize = subParts[i].Size;
            }

            List<ICommandState> combinedList = new List<ICommandState>();
            combinedList.AddRange(handleDragPositionStates);
            combinedList.AddRange(handleDragRotationStates);
            combinedList.AddRange(handleDragScaleStates);

            MultipleCommandWrapper multipleCommandWrapper = new MultipleCommandWrapper(combinedList, commandName);
            StudioUndo.Instance.RegisterCommandState(multipleCommandWrapper);
        }

        /// <summary>
        /// Disables and forgets the active gizmo; the gizmo object stays cached for the next
        /// ShowHandle.
        /// </summary>
        protected virtual void HideHandle()
        {
            if (activeGizmo != null) {
                activeGizmo.SetEnabled(false);
                activeGizmo = null;
            }
        }

        public virtual bool HasUserFacingColor()
        {
            // Base parts report a user-facing colour; derived views can override this.
            return true;
        }

        /// <summary>
        /// The layer follows ShouldBeVisible: the depot's normal layer when visible, its invisible
        /// layer otherwise.
        /// </summary>
        public virtual void SetLayer()
        {
            if (ShouldBeVisible()) {
                gameObject.layer = partSerializationDepot.normalLayer;
            }
            else {
                gameObject.layer = partSerializationDepot.invisibleLayer;
            }
        }

        /// <summary>
        /// Tweens each renderer over a quarter second toward a near-white tint three quarters of
        /// the way from its original colour, and disables colliders. For example, blue (0,0,1) goes
        /// to (0.75,0.75,1).
        /// </summary>
        public virtual void SetInvalidIndicatable()
        {
            if (meshRenderers.Count == 0) {
                return;
            }
                
            // Originals are recorded only on the first indication, so a later call never stores an
            // already tinted colour as the original.
            if (originalColors.Count == 0) {
                foreach (var meshRend in meshRenderers) {
                    originalColors.Add(meshRend, meshRend.material.GetColor("_Color"));
                }
            }

            foreach (var meshRend in meshRenderers) {
                Color tintColor = Color.Lerp(originalColors[meshRend], new Color(1f, 1f, 1f, 1f), 0.75f);
                meshRend.material.DOColor(tintColor, "_Color", 0.25f).SetEase(Ease.OutQuad);
            }

            if (partColliders is not null) {
                foreach (Collider collider in partColliders) {
                    collider.enabled = false;
                }
            }
        }

        /// <summary>
        /// Pulses each renderer back and forth forever between its current colour and a yellow tint
        /// 45% of the way from its original; for example, blue (0,0,1) pulses toward
        /// (0.45,0.45,0.55). The tweens are kept so ClearIndicatable can stop them, and the outline
        /// is made to show through occluders.
        /// </summary>
        public virtual void SetValidIndicatable()
        {
            if (meshRenderers.Count == 0) {
                return;
            }

            if (originalColors.Count == 0) {
                foreach (var meshRend in meshRenderers) {
                    originalColors.Add(meshRend, meshRend.material.GetColor("_Color"));
                }
            }

            foreach (var meshRend in meshRenderers) {
                Color tintColor = Color.Lerp(originalColors[meshRend], new Color(1f, 1f, 0f, 1f), 0.45f);
                var tween = meshRend.material.DOColor(tintColor, "_Color", 0.75f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
                indicatableTweeners.Add(tween);
            }

            indicationInProgress = true;

            highlight.seeThrough = SeeThroughMode.AlwaysWhenOccluded;
            highlight.UpdateMaterialProperties();
        }

        /// <summary>
        /// Stops the pulses, returns each renderer to its recorded original, re-enables colliders
        /// and turns see-through off. It reads originalColors, so an earlier indication call must
        /// have filled it.
        /// </summary>
        public virtual void ClearIndicatable(bool isIndicated)
        {
            if (meshRenderers.Count == 0) {
                return;
            }

            foreach (Tweener tweener in indicatableTweeners) {
                // Killed without completing, so each colour stays where the pulse left it until
                // the tweens below take over.
                tweener.Kill(false);
            }
            indicatableTweeners = new List<Tweener>();

            // With isIndicated, each renderer jumps back to its original colour, flashes yellow
            // four times at 0.1 seconds per step, then eases back over 0.25 seconds; otherwise it
            // simply fades back over 0.25 seconds.
            if (isIndicated) {
                foreach (var meshRenderer in meshRenderers) {
                    meshRenderer.material.SetColor("_Color", originalColors[meshRenderer]);
                    meshRenderer.material.DOColor(Color.yellow, "_Color", 0.1f).SetLoops(4, LoopType.Yoyo).SetEase(Ease.Flash)
                        .OnComplete(()=> {
                            meshRenderer.material.DOColor(originalColors[meshRenderer], "_Color", 0.25f);
                        });
                }
            }
            else {
                foreach (var meshRenderer in meshRenderers) {
                    meshRenderer.material.DOColor(originalColors[meshRenderer], "_Color", 0.25f).SetEase(Ease.Linear);
                }
            }

            foreach (Collider collider in partColliders) {
                collider.enabled = true;
            }

            highlight.seeThrough = SeeThroughMode.Never;
            highlight.UpdateMaterialProperties();
            indicationInProgress = false;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        /// <summary>
        /// The selectable item is the Part itself, not this view.
        /// </summary>
        public ISelectable GetSelectable() {
            return part;
        }

        /// <summary>
        /// Opens a two-button modal. Only the right button acts, and it unlocks every selected part
        /// through CustomModelManager, not only this one.
        /// </summary>
        public virtual void HandleLockedEditAttempted() {
            GenericModalData genericModalData = new GenericModalData();
            genericModalData.titleText = "This Part is Synchronized To An Imported Model";
            genericModalData.bodyText = "Because this part was imported from a custom model, it is locked to most changes. " +
                "You can desynchronize the model to make changes, but then the model will not update if the source file changes.";
            genericModalData.buttonLeftText = "Cancel";
            genericModalData.buttonRightText = "Desynchronize";
            genericModalData.buttonType = GenericModalData.ButtonType.TwoButtons;
            genericModalData.onButtonRightAction = () => {
                CustomModelManager.Instance.UnlockSelectedParts();
            };
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
        }

        /// <summary>
        /// Base parts cannot be selected while animating; derived views can override this.
        /// </summary>
        public virtual bool CanBeSelectedWhileAnimating()
        {
            return false;
        }
    }
}
