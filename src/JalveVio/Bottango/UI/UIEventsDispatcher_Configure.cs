/*
 * Runs the configure-mode side of the editor UI. It reacts to part selection changes by switching
 * between the hierarchy and inspector panels, expressing poses when a pose part is picked, and
 * showing one shared move, rotate or scale gizmo when more than one part is selected.
 * SetThisDispatcherActive subscribes OnSelectionChanged and SetThisDispatcherInactive unsubscribes
 * it, so selection handling runs only between those two calls. A multi-gizmo drag snapshots home
 * transforms and sizes in HandleDragBegin, and FinishMultiHandleDrag turns that snapshot into one
 * undo entry. HandleEvent keeps gizmo settings, keyboard suppression, hints and target-pose
 * editing in step with broadcast UI events, while Update polls for the delete and duplicate
 * shortcuts.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEventsDispatcher_Configure : UIEventsDispatcher
    {
        #region Variables
        /// <summary>
        /// Panel type that was active when UIEvent_ShowHint arrived, so that UIEvent_EndHint can
        /// restore it.
        /// </summary>
        private System.Type cachedActiveForHint;

        /// <summary>
        /// Links each multi gizmo to the PartTransformGizmo behaviour added to it. Entries are
        /// added only when GetDesiredGizmo first creates a gizmo for a tool, so there is at most
        /// one entry each for move, rotate and scale.
        /// </summary>
        private Dictionary<RTG.Gizmo, PartTransformGizmo> gizmosToTransfomrGizmo = new Dictionary<RTG.Gizmo, PartTransformGizmo>();
        /// <summary>
        /// Set once a keyboard delete has been started and cleared by UIEvent_HideGenericModal.
        /// While it is set, Update ignores the delete and backspace keys.
        /// </summary>
        private bool deleteSelectionInProgress = false;

        /// <summary>
        /// Created lazily, one per tool. activeMultiGizmo is whichever of them is shown for the
        /// current multi-part selection, or null when none is shown.
        /// </summary>
        private RTG.MoveGizmo multiMoveGizmo;
        private RTG.RotationGizmo multiRotateGizmo;
        private RTG.ScaleGizmo multiScaleGizmo;
        private RTG.Gizmo activeMultiGizmo;

        /// <summary>
        /// Holds a newly created gizmo until the next LateUpdate enables it and clears this field.
        /// </summary>
        private RTG.Gizmo enableHackGizmo;

        /// <summary>
        /// Start-of-drag snapshots keyed by top-level selected part. Each list holds the part's own
        /// state at index 0, followed by one state per child in GetAllChildParts order.
        /// </summary>
        private Dictionary<Articulation.Part, List<PartHomeRotationCommandState>> rotationCommandStates;
        private Dictionary<Articulation.Part, List<PartHomePositionCommandState>> positionCommandStates;
        /// <summary>
        /// Holds entries only for parts that are Articulation.Structure.
        /// </summary>
        private Dictionary<Articulation.Part, SizeCommandState> sizeCommandStates;

        /// <summary>
        /// True while an indication or a file browser is open. It turns off the keyboard shortcuts
        /// in Update.
        /// </summary>
        private bool supressKeyboardInput = false;

        /// <summary>
        /// Non-null between UIEvent_BeginSetTargetPose and UIEvent_EndSetTargetPose. While it is
        /// set, selection changes are ignored and keyboard shortcuts are off.
        /// </summary>
        private TargetPose targetPoseBeingEdited = null;
        /// <summary>
        /// True while the last UIEvent_PoseAnimatableSelectionChanged listed at least one
        /// animatable. It blocks the delete key.
        /// </summary>
        private bool poseAnimatablesSelected = false;

        /// <summary>
        /// Records that selecting a TargetPose, PoseBlend or PoseMixer moved animatables away from
        /// home. The next selection that leaves it must then jog everything back.
        /// </summary>
        private bool partWasExpressedViaSelection;
        #endregion

        /// <summary>
        /// Handles every part selection change in three independent stages: leaving a single
        /// selection, landing on a single selection, and showing or hiding the multi gizmo. All
        /// three compare the count before the change with the count after it.
        /// </summary>
        protected void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            if (targetPoseBeingEdited != null) return;

            List<Articulation.Part> newSelection = SelectionUtil.CurrentSelectionToParts();

            // Rebuilds the previous count from the change lists. For example, 3 selected now with
            // 1 newly added and 0 removed gives 3 - 1 + 0 = 2 before. Swapping one part for
            // another gives 1 - 1 + 1 = 1.
            int numberOfSelectedItemsBeforeThisChange = selectedItems.Count - newlySelected.Count + unselected.Count;

            // Going from exactly one part to zero or several closes the inspector and returns to
            // the hierarchy panel.
            if (numberOfSelectedItemsBeforeThisChange == 1 && newSelection.Count != 1)
            {
                EventsManager.Instance.SendEvent(new UIEvent_EndTabInspector());

                typeToSetActive = typeof(HierarchyPanel);
                SetMenuActiveIfAny();

                if (partWasExpressedViaSelection)
                {
                    JogAllAnimatablesToHome();
                    partWasExpressedViaSelection = false;
                }

                // In Bolt projects the project hint reappears only when the selection becomes
                // empty.
                if(ProjectDefaults.Instance.BoltProject && newSelection.Count == 0)
                {
                    ShowBoltHint();
                }
            }

            // Ending with exactly one part either opens the inspector, when coming from zero or
            // several parts, or refreshes it, when one part was swapped for another.
            if (newSelection.Count == 1)
            {
                if (numberOfSelectedItemsBeforeThisChange != 1)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ShowTabInspector());
                    typeToSetActive = typeof(InspectorPanel);
                    SetMenuActiveIfAny();
                }
                else
                {
                    EventsManager.Instance.SendEvent(new UIEvent_RefreshTabInspector());

                    if (ProjectDefaults.Instance.BoltProject) 
                    {
                        // For a swap in a Bolt project, the hint is shown again only when a joint
                        // or motor is replaced by something that is neither.
                        if (unselected[0] is ArticulationJoint || unselected[0] is Articulation.Motor)
                        {
                            if (!(newlySelected[0] is ArticulationJoint) && !(newlySelected[0] is Articulation.Motor))
                                ShowBoltHint();
                        }
                    }
                }

                // A selected TargetPose is expressed, a PoseBlend is initialized to its driver's
                // home target, and a PoseMixer is only flagged. Any other single part jogs
                // everything home if a pose had been expressed before.
                if(newSelection[0] is TargetPose)
                {
                    (newSelection[0] as TargetPose).ExpressPose();
                    partWasExpressedViaSelection = true;
                }
                else if (newSelection[0] is PoseBlend)
                {
                    (newSelection[0] as PoseBlend).
                        InitializePose((newSelection[0] as PoseBlend).GetAnimatableDriver().GetHomeTarget() as DimensionalMovementDriverTarget, true, false);
                    partWasExpressedViaSelection = true;
                }
                else if (newSelection[0] is PoseMixer)
                {
                    partWasExpressedViaSelection = true;
                }
                else
                {
                    if (partWasExpressedViaSelection)
                    {
                        JogAllAnimatablesToHome();
                        partWasExpressedViaSelection = false;
                    }
                }
            }

            // Each path that shows a gizmo sets its targets to the whole new selection.
            if (newSelection.Count > 1)
            {
                // Still in multi-select with a gizmo already shown: only its targets change.
                if (numberOfSelectedItemsBeforeThisChange > 1 && activeMultiGizmo != null)
                {
                    activeMultiGizmo.SetEnabled(true);
                    UpdateGizmoTargets(activeMultiGizmo, newSelection);
                }
                else
                {
                    // Otherwise the gizmo comes from the active tool. The View tool yields null,
                    // so multi-select can begin with no gizmo shown.
                    activeMultiGizmo = GetDesiredGizmo();
                    if (activeMultiGizmo != null)
                    {
                        activeMultiGizmo.SetEnabled(true);
                        UpdateGizmoTargets(activeMultiGizmo, newSelection);
                    }
                    // UIEvent_MultiSelectBegin is sent only on the step up from zero or one part,
                    // not when a multi selection grows while no gizmo is shown.
                    if (numberOfSelectedItemsBeforeThisChange <= 1)
                        EventsManager.Instance.SendEvent(new UIEvent_MultiSelectBegin());
                }
            }
            else
            {
                // Dropping to zero or one item hides the multi gizmo and ends multi-select. It is
                // a no-op when no gizmo was active and multi-select was not in progress.
                if (activeMultiGizmo != null || numberOfSelectedItemsBeforeThisChange > 1)
                {
                    if (activeMultiGizmo != null)
                        activeMultiGizmo.SetEnabled(false);
                    activeMultiGizmo = null;

                    EventsManager.Instance.SendEvent(new UIEvent_MultiSelectEnd());
                }
            }
        }

        /// <summary>
        /// Returns the gizmo for the active tool and creates it on first use. A new gizmo gets a
        /// PartTransformGizmo with the current space, the channel for its tool and the current
        /// pivot. It is registered in gizmosToTransfomrGizmo, left disabled, queued in
        /// enableHackGizmo, and given drag handlers. Later space or pivot changes reach it through
        /// HandleEvent. View and any unlisted tool return null.
        /// </summary>
        private RTG.Gizmo GetDesiredGizmo()
        {
            switch (ToolsManager.Instance.activeTool)
            {
                case ToolsManager.Tool.View:
                    return null;
                case ToolsManager.Tool.Move:
                    if(multiMoveGizmo == null)
                    {
                        multiMoveGizmo = RTG.RTGizmosEngine.Get.CreateMoveGizmo();
                        PartTransformGizmo moveBehaviour = multiMoveGizmo.Gizmo.AddBehaviour<PartTransformGizmo>();
                        moveBehaviour.SetTransformSpace(ToolsManager.Instance.GetActiveSpace());
                        moveBehaviour.SetTransformChannelFlags(RTG.ObjectTransformGizmo.Channels.Position);
                        // A Local pivot transforms each object about its own mesh pivot; any other
                        // pivot uses the center of the group.
                        moveBehaviour.SetTransformPivot(ToolsManager.Instance.activePivot == ToolsManager.Pivot.Local ? RTG.GizmoObjectTransformPivot.ObjectMeshPivot : RTG.GizmoObjectTransformPivot.ObjectGroupCenter);
                        gizmosToTransfomrGizmo.Add(multiMoveGizmo.Gizmo, moveBehaviour);
                        // The gizmo starts disabled; LateUpdate enables it through enableHackGizmo
                        // unless a caller enables it earlier.
                        multiMoveGizmo.Gizmo.SetEnabled(false);
                        enableHackGizmo = multiMoveGizmo.Gizmo;

                        // Handlers are attached only at creation, so each fires once per drag of
                        // this gizmo.
                        multiMoveGizmo.Gizmo.PostDragBegin += HandleDragBegin;
                        multiMoveGizmo.Gizmo.PostDragEnd += MultiMoveEnd;
                    }
                    return multiMoveGizmo.Gizmo;
                case ToolsManager.Tool.Rotate:
                    if(multiRotateGizmo == null)
                    {
                        multiRotateGizmo = RTG.RTGizmosEngine.Get.CreateRotationGizmo();
                        PartTransformGizmo rotateBehaviour = multiRotateGizmo.Gizmo.AddBehaviour<PartTransformGizmo>();
                        rotateBehaviour.SetTransformSpace(ToolsManager.Instance.GetActiveSpace());
                        rotateBehaviour.SetTransformChannelFlags(RTG.ObjectTransformGizmo.Channels.Rotation);
                        rotateBehaviour.SetTransformPivot(ToolsManager.Instance.activePivot == ToolsManager.Pivot.Local ? RTG.GizmoObjectTransformPivot.ObjectMeshPivot : RTG.GizmoObjectTransformPivot.ObjectGroupCenter);
                        gizmosToTransfomrGizmo.Add(multiRotateGizmo.Gizmo, rotateBehaviour);
                        multiRotateGizmo.Gizmo.SetEnabled(false);
                        enableHackGizmo = multiRotateGizmo.Gizmo;
                        
                        multiRotateGizmo.Gizmo.PostDragBegin += HandleDragBegin;
                        multiRotateGizmo.Gizmo.PostDragEnd += MultiRotateEnd;
                    }
                    return multiRotateGizmo.Gizmo;
                case ToolsManager.Tool.Scale:
                    if(multiScaleGizmo == null)
                    {
                        multiScaleGizmo = RTG.RTGizmosEngine.Get.CreateScaleGizmo();
                        PartTransformGizmo scaleBehaviour = multiScaleGizmo.Gizmo.AddBehaviour<PartTransformGizmo>();
                        scaleBehaviour.SetTransformSpace(ToolsManager.Instance.GetActiveSpace());
                        scaleBehaviour.SetTransformChannelFlags(RTG.ObjectTransformGizmo.Channels.Scale);
                        scaleBehaviour.SetTransformPivot(ToolsManager.Instance.activePivot == ToolsManager.Pivot.Local ? RTG.GizmoObjectTransformPivot.ObjectMeshPivot : RTG.GizmoObjectTransformPivot.ObjectGroupCenter);
                        gizmosToTransfomrGizmo.Add(multiScaleGizmo.Gizmo, scaleBehaviour);
                        multiScaleGizmo.Gizmo.SetEnabled(false);
                        enableHackGizmo = multiScaleGizmo.Gizmo;

                        multiScaleGizmo.Gizmo.PostDragBegin += HandleDragBegin;
                        multiScaleGizmo.Gizmo.PostDragEnd += MultiScaleEnd;

                        // Makes the positive-direction slider and its cap visible on axes 0, 1 and
                        // 2. UpdateGizmoTargets applies the same settings again on each retarget.
                        multiScaleGizmo.LookAndFeel3D.SetSliderVisible(0, RTG.AxisSign.Positive, true);
                        multiScaleGizmo.LookAndFeel3D.SetSliderCapVisible(0, RTG.AxisSign.Positive, true);
                        multiScaleGizmo.LookAndFeel3D.SetSliderVisible(1, RTG.AxisSign.Positive, true);
                        multiScaleGizmo.LookAndFeel3D.SetSliderCapVisible(1, RTG.AxisSign.Positive, true);
                        multiScaleGizmo.LookAndFeel3D.SetSliderVisible(2, RTG.AxisSign.Positive, true);
                        multiScaleGizmo.LookAndFeel3D.SetSliderCapVisible(2, RTG.AxisSign.Positive, true);
                    }
                    return multiScaleGizmo.Gizmo;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Snapshots the starting home position and rotation of every selected top-level part and
        /// its children, plus the size of Structure parts. New dictionaries are made for each drag,
        /// so states from an earlier drag are not reused.
        /// </summary>
        private void HandleDragBegin(RTG.Gizmo gizmo, int handleId)
        {
            positionCommandStates = new Dictionary<Articulation.Part, List<PartHomePositionCommandState>>();
            rotationCommandStates = new Dictionary<Articulation.Part, List<PartHomeRotationCommandState>>();
            sizeCommandStates = new Dictionary<Articulation.Part, SizeCommandState>();

            List<Articulation.Part> allSelectedParts = Articulation.PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());
            foreach (Articulation.Part part in allSelectedParts)
            {
                List<PartHomePositionCommandState> allPartPositionCommands = new List<PartHomePositionCommandState>();
                List<PartHomeRotationCommandState> allPartRotationCommands = new List<PartHomeRotationCommandState>();

                // Index 0 is the top-level part itself; the children follow in the order
                // FinishMultiHandleDrag uses to match them by index.
                allPartPositionCommands.Add(new PartHomePositionCommandState(part));
                allPartRotationCommands.Add(new PartHomeRotationCommandState(part));
                foreach (Articulation.Part child in Articulation.PartDepot.Instance.GetAllChildParts(part))
                {
                    allPartPositionCommands.Add(new PartHomePositionCommandState(child));
                    allPartRotationCommands.Add(new PartHomeRotationCommandState(child));
                }

                positionCommandStates.Add(part, allPartPositionCommands);
                rotationCommandStates.Add(part, allPartRotationCommands);

                // Size is recorded only for Structure parts, the same parts whose Size is read
                // when the drag ends.
                if(part is Articulation.Structure)
                {
                    sizeCommandStates.Add(part, new SizeCommandState(part));
                }
            }
        }

        /// <summary>
        /// The three end handlers differ only in the undo label they pass on.
        /// </summary>
        private void MultiMoveEnd(RTG.Gizmo gizmo, int handleId)
        {
            FinishMultiHandleDrag("Parts Moved");
        }

        private void MultiRotateEnd(RTG.Gizmo gizmo, int handleId)
        {
            FinishMultiHandleDrag("Parts Rotated");
        }

        private void MultiScaleEnd(RTG.Gizmo gizmo, int handleId)
        {
            FinishMultiHandleDrag("Parts Size Changed");
        }

        /// <summary>
        /// Fills in ending values from the parts' current home transforms and sizes, then registers
        /// everything as one MultipleCommandWrapper, so a single undo reverts the whole drag. It
        /// needs the same top-level parts and child lists as HandleDragBegin saw, because it looks
        /// them up by key and by index.
        /// </summary>
        private void FinishMultiHandleDrag(string commandName)
        {
            List<ICommandState> commandsToReplace = new List<ICommandState>();

            List<Articulation.Part> allSelectedParts = Articulation.PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());
            foreach (Articulation.Part part in allSelectedParts)
            {
                // Dictionary lookups by key: every top-level part returned here must have been
                // snapshotted at drag begin.
                List<PartHomeRotationCommandState> allPartRotationCommands = rotationCommandStates[part];
                List<PartHomePositionCommandState> allPartPositionCommands = positionCommandStates[part];

                // root part rotations and positions
                allPartRotationCommands[0].endingRotation = part.HomeLocalRotation;
                allPartPositionCommands[0].endingPosition = part.HomeLocalPosition;

                // child parts rotations and positions
                List<Articulation.Part> allChildParts = Articulation.PartDepot.Instance.GetAllChildParts(part);
                // Child i is stored at i + 1. For example, a part with two children has three
                // entries: index 0 for itself, then 1 and 2 for the children.
                for (int i = 0; i < allChildParts.Count; i++)
                {
                    allPartRotationCommands[i + 1].endingRotation = allChildParts[i].HomeLocalRotation;
                    allPartPositionCommands[i + 1].endingPosition = allChildParts[i].HomeLocalPosition;
                }

                // For each part, its rotation states go into the combined list before its position
                // states.
                commandsToReplace.AddRange(allPartRotationCommands);
                commandsToReplace.AddRange(allPartPositionCommands);

                if (part is Articulation.Structure)
                {
                    SizeCommandState sizeCommand = sizeCommandStates[part];
                    sizeCommand.endingSize = (part as Articulation.Structure).Size;
                    commandsToReplace.Add(sizeCommand);
                }
            }

            StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(commandsToReplace, commandName));
        }

        /// <summary>
        /// Points the gizmo's behaviour at the game objects of every given part. The gizmo must
        /// come from gizmosToTransfomrGizmo, and the list must not be empty, because a Local pivot
        /// reads its last element. Callers pass selections of more than one part.
        /// </summary>
        private void UpdateGizmoTargets(RTG.Gizmo gizmo, List<Articulation.Part> newSelection)
        {
            PartTransformGizmo transformGizmo = gizmosToTransfomrGizmo[gizmo];
            List<GameObject> allObjects = new List<GameObject>();
            foreach (Articulation.Part part in newSelection)
            {
                allObjects.Add(part.partView.gameObject);
            }
            transformGizmo.SetTargetObjects(allObjects);
            
            // With a Local pivot, the last part in the list becomes the pivot object.
            if (ToolsManager.Instance.activePivot == ToolsManager.Pivot.Local)
                transformGizmo.SetTargetPivotObject(allObjects[allObjects.Count - 1]);
            
            // The scale slider settings are reapplied whenever the scale gizmo exists, even when
            // the gizmo being retargeted is move or rotate.
            if(multiScaleGizmo != null)
            {
                multiScaleGizmo.LookAndFeel3D.SetSliderVisible(0, RTG.AxisSign.Positive, true);
                multiScaleGizmo.LookAndFeel3D.SetSliderCapVisible(0, RTG.AxisSign.Positive, true);
                multiScaleGizmo.LookAndFeel3D.SetSliderVisible(1, RTG.AxisSign.Positive, true);
                multiScaleGizmo.LookAndFeel3D.SetSliderCapVisible(1, RTG.AxisSign.Positive, true);
                multiScaleGizmo.LookAndFeel3D.SetSliderVisible(2, RTG.AxisSign.Positive, true);
                multiScaleGizmo.LookAndFeel3D.SetSliderCapVisible(2, RTG.AxisSign.Positive, true);
            }
        }

        #region Message Handling
        /// <summary>
        /// Lets the base class handle the event first, then acts on at most one matching event
        /// type. Panel changes are made by setting typeToSetActive.
        /// </summary>
        public override void HandleEvent(Core.Events.BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if(baseEvent is UIEvent_PartCreateButtonClicked)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ShowTabCreate());
                typeToSetActive = typeof(CreatePanel);
            }
            else if(baseEvent is UIEvent_CloseCreateClicked)
            {
                EventsManager.Instance.SendEvent(new UIEvent_HideTabCreate());
                typeToSetActive = typeof(HierarchyPanel);
            }
            else if(baseEvent is UIEvent_BeginSpawnPart)
            {
                EventsManager.Instance.SendEvent(new UIEvent_HideTabCreate());
                typeToSetActive = typeof(InspectorPanel);
            }
            else if(baseEvent is Core.UI.UIEvent_BeginIndication)
            {
                EventsManager.Instance.SendEvent(new UIEvent_HideTabCreate());
                supressKeyboardInput = true;
            }
            else if(baseEvent is Core.UI.UIEvent_EndIndication)
            {
                supressKeyboardInput = false;
            }
            else if(baseEvent is UIEvent_ShowHint)
            {
                // Remembers the panel to return to when the hint ends.
                cachedActiveForHint = currentActiveType;
                typeToSetActive = typeof(Hint);
            }
            else if(baseEvent is UIEvent_EndHint)
            {
                typeToSetActive = cachedActiveForHint;
            }
            else if(baseEvent is UIEvent_SetModeAnimate)
            {
                EventsManager.Instance.SendEvent(new UIEvent_HideTabCreate());
            }
            else if (baseEvent is UIEvent_FileOpened)
            {
                // After a file is opened, every joint's view is reset to its home transform.
                foreach(ArticulationJoint joint in Articulation.PartDepot.Instance.GetParts<ArticulationJoint>())
                {
                    joint.partView.ResetViewTransformToHomeTransform();
                }
            }
            else if(baseEvent is UIEvent_HideGenericModal)
            {
                deleteSelectionInProgress = false;
            }
            else if (baseEvent is UIEvent_ToolChanged)
            {
                // A tool change matters here only during multi-select: the old gizmo is hidden and
                // the one for the new tool is shown and retargeted. Switching to View leaves none
                // shown. With zero or one part selected nothing happens, and the new tool is used
                // at the next multi-select.
                if (StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count > 1)
                {
                    if(activeMultiGizmo != null)
                    {
                        activeMultiGizmo.SetEnabled(false);
                    }

                    activeMultiGizmo = GetDesiredGizmo();
                    if (activeMultiGizmo != null)
                    {
                        activeMultiGizmo.SetEnabled(true);
                        UpdateGizmoTargets(activeMultiGizmo, SelectionUtil.CurrentSelectionToParts());
                    }
                }
            }
            else if (baseEvent is UIEvent_SpaceChanged)
            {
                // Space is pushed to every gizmo created so far, hidden ones included, so a later
                // tool switch shows the current space.
                if (gizmosToTransfomrGizmo.Count > 0)
                {
                    foreach (RTG.Gizmo gizmo in gizmosToTransfomrGizmo.Keys)
                    {
                        gizmosToTransfomrGizmo[gizmo].SetTransformSpace(ToolsManager.Instance.GetActiveSpace());
                    }
                }
            }
            else if (baseEvent is UIEvent_PivotChanged)
            {
                // Pivot mode is updated the same way; the pivot object itself is set only in
                // UpdateGizmoTargets.
                if (gizmosToTransfomrGizmo.Count > 0)
                {
                    foreach (RTG.Gizmo gizmo in gizmosToTransfomrGizmo.Keys)
                    {
                        gizmosToTransfomrGizmo[gizmo].SetTransformPivot(ToolsManager.Instance.activePivot == ToolsManager.Pivot.Local ? RTG.GizmoObjectTransformPivot.ObjectMeshPivot : RTG.GizmoObjectTransformPivot.ObjectGroupCenter);
                    }
                }
            }
            else if(baseEvent is UIEvent_UndoStackChanged)
            {
                UIEvent_UndoStackChanged stackChangeEvent = baseEvent as UIEvent_UndoStackChanged;
                // The gizmo is refreshed on undo and redo, so it follows parts moved by them.
                if (stackChangeEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                {
                    if (activeMultiGizmo != null)
                        gizmosToTransfomrGizmo[activeMultiGizmo].RefreshPositionAndRotation();
                }

                // For stack changes other than Added, each part in a position command gets
                // UIEvent_PartHomeLocalTransformChanged. The event carries the part's current
                // rotation and either the starting position, for Apply, or the ending position,
                // for any other change type.
                if (StudioUndo.CommandStateIsOrContainsType<PartHomePositionCommandState>(stackChangeEvent.commandState))
                {
                    if (stackChangeEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                    {
                        List<PartHomePositionCommandState> commandStates = StudioUndo.GetCommandStates<PartHomePositionCommandState>(stackChangeEvent.commandState);
                        foreach (PartHomePositionCommandState commandState in commandStates)
                        {
                            Vector3 finalPosition = stackChangeEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply ? commandState.startingPosition : commandState.endingPosition;
                            EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(commandState.target, commandState.target.HomeLocalRotation, finalPosition));
                        }
                    }
                }

                // Same rule for rotation commands: the starting rotation for Apply, otherwise the
                // ending rotation, together with the part's current position.
                if (StudioUndo.CommandStateIsOrContainsType<PartHomeRotationCommandState>(stackChangeEvent.commandState))
                {
                    if (stackChangeEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                    {
                        List<PartHomeRotationCommandState> commandStates = StudioUndo.GetCommandStates<PartHomeRotationCommandState>(stackChangeEvent.commandState);
                        foreach (PartHomeRotationCommandState commandState in commandStates)
                        {
                            Quaternion finalRotation = stackChangeEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply ? commandState.startingRotation : commandState.endingRotation;
                            EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(commandState.target, finalRotation, commandState.target.HomeLocalPosition));
                        }
                    }
                }
            }
            else if(baseEvent is UIEvent_FileBrowswerOpened)
            {
                supressKeyboardInput = true;
            }
            else if(baseEvent is UIEvent_FileBrowswerClosed)
            {
                supressKeyboardInput = false;
            }
            else if (baseEvent is UIEvent_BeginSetTargetPose)
            {
                targetPoseBeingEdited = (baseEvent as UIEvent_BeginSetTargetPose).targetPose;
            }
            else if (baseEvent is UIEvent_EndSetTargetPose)
            {
                targetPoseBeingEdited = null;
            }
            else if (baseEvent is UIEvent_PoseEligableJogBegan)
            {
                // Keys the targets by their animatable, then hands them to the pose being edited.
                // Dictionary.Add throws if two targets share an animatable. This branch needs
                // targetPoseBeingEdited to be set when the event arrives.
                Dictionary<IAnimatable, IAnimatableDriverTarget> allTargets = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
                foreach (IAnimatableDriverTarget target in (baseEvent as UIEvent_PoseEligableJogBegan).targets)
                {
                    allTargets.Add(target.GetAnimatableDriver().GetAnimatable(), target);
                }
                targetPoseBeingEdited.ProcessTargets(allTargets);
            }
            else if (baseEvent is UIEvent_PoseAnimatableSelectionChanged)
            {
                poseAnimatablesSelected = (baseEvent as UIEvent_PoseAnimatableSelectionChanged).animatables.Count > 0;
            }
        }

        public override void HandleEndOfEvent(Core.Events.BaseEvent uiEvent)
        {
            // on coming back to configure.  we need to do the queing now, instead of when the jog to this mode was called.
            if(uiEvent is UIEvent_SetModeConfigure)
            {
                typeToSetActive = typeof(HierarchyPanel);
            }

            base.HandleEndOfEvent(uiEvent);
        }
        #endregion

        #region Self Management
        /// <summary>
        /// Order on activation: unblock delete, reopen the inspector for a single selection,
        /// subscribe to selection changes, jog all animatables home, show the Bolt hint if needed,
        /// then let the base class finish activating.
        /// </summary>
        public override void SetThisDispatcherActive()
        {
            DeleteBlockerHack.Instance.blockDelete = false;

            // If we are only selecting a single part, re-show the inspector.
            if (SelectionUtil.CurrentSelectionToParts().Count == 1)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ShowTabInspector());
                typeToSetActive = typeof(InspectorPanel);
                SetMenuActiveIfAny();
            }

            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;

            // Returns all animatables to their home targets; no animatables are excluded.
            JogAllAnimatablesToHome();

            if(ProjectDefaults.Instance.BoltProject)
            {
                ShowBoltHint();
            }

            base.SetThisDispatcherActive();
        }

        /// <summary>
        /// Shows the project hint. Its button opens ShowConvertWarning.
        /// </summary>
        private void ShowBoltHint()
        {
            HintData data = new HintData("Project Setup", "The setup of this project is shown so you can learn how Bottango Studio works. You cannot make any changes unless you convert this project to a Studio Project.",
                "Convert To Studio", () => { ShowConvertWarning(); });
            EventsManager.Instance.SendEvent(new UIEvent_ShowHint(data));
        }

        /// <summary>
        /// Builds a two-button modal with a close option. Confirming switches the project type to
        /// Studio, selects the Move tool, makes sure a single part is selected and sends
        /// UIEvent_BoltToStudioConversion. Cancel and close both show the Bolt hint again, so the
        /// hint stays up until the project is converted.
        /// </summary>
        private void ShowConvertWarning()
        {
            GenericModalData modalData = new GenericModalData();
            modalData.bodyText = "<b><color=red>WARNING!</color></b>\n\r\n\rA studio project allows you to change all parts of your robot’s setup. You could easily make changes that will cause your real world robot to be damaged or cause damage to its surroundings. DO NOT convert to a studio project unless you have learned Bottango Studio, and understand the risks.";
            modalData.titleText = "Convert To Studio?";
            modalData.buttonType = GenericModalData.ButtonType.TwoButtons;
            modalData.buttonRightText = "I Understand";
            modalData.onButtonRightAction += () =>
            {
                ProjectDefaults.Instance.defaults.projectType = ProjectDefaults.Defaults.ProjectType.Studio;
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Move); // Move is a configure mode only tool, so set it to avoid errors in Animate

                // just to make things easier, select the first part if we don't have a selection
                if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() == null)
                {
                    // Replaces an empty or multi-part selection with the first top-level part,
                    // which requires at least one top-level part to exist.
                    StudioSelectionManager.Instance.PartSelectionSet.SetSelection(Articulation.PartDepot.Instance.GetTopLevelParts()[0]);
                }

                EventsManager.Instance.SendEvent(new UIEvent_BoltToStudioConversion());
            };
            modalData.buttonLeftText = "Cancel";
            modalData.onButtonLeftAction += () => { ShowBoltHint(); };
            modalData.showClose = true;
            modalData.onCloseAction += () => { ShowBoltHint(); };

            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
        }

        /// <summary>
        /// Cancels a target pose edit that is in progress, hides the create and inspector tabs and
        /// the multi gizmo, and unsubscribes from selection changes. activeMultiGizmo keeps its
        /// value, so a later multi-select can re-enable the same gizmo.
        /// </summary>
        public override void SetThisDispatcherInactive()
        {
            if(targetPoseBeingEdited != null)
            {
                targetPoseBeingEdited.EndSettingPose(false);
                EventsManager.Instance.SendEvent(new UIEvent_EndSetTargetPose(targetPoseBeingEdited, false));
                EventsManager.Instance.SendEvent(new UIEvent_EndHint());
            }

            EventsManager.Instance.SendEvent(new UIEvent_HideTabCreate());
            EventsManager.Instance.SendEvent(new UIEvent_EndTabInspector());
            if (activeMultiGizmo != null)
            {
                activeMultiGizmo.SetEnabled(false);
            }

            // can be configure for bolt projects that only contain interpolables, etc
            if (StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
            }

            if (ProjectDefaults.Instance.BoltProject)
            {
                // Ends the hint shown for Bolt projects on activation.
                EventsManager.Instance.SendEvent(new UIEvent_EndHint());
            }
        }

        /// <summary>
        /// Runs every frame. It first sets whether the active gizmo may start a drag, then handles
        /// the delete and duplicate shortcuts unless keyboard input is suppressed, a target pose is
        /// being edited, or the project is a Bolt project.
        /// </summary>
        private void Update()
        {
            if(activeMultiGizmo != null)
            {
                // Holding either Alt key stops the gizmo from starting a drag. This runs before
                // the early return below, so it holds even when shortcuts are off.
                gizmosToTransfomrGizmo[activeMultiGizmo].SetCanBeginDrag(!Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt));
            }
            
            if (supressKeyboardInput || targetPoseBeingEdited != null || ProjectDefaults.Instance.BoltProject) return;

            // Delete
            if (!deleteSelectionInProgress && !poseAnimatablesSelected && StudioSelectionManager.Instance.BlendTargetSelectionSet.CurrentSelection.Count <= 0 && !InputFieldSelectionHelper.AnyInputFieldSelected())
            {
                if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
                {
                    if(StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count > 0)
                    {
                        List<Articulation.Part> currentSelection = SelectionUtil.CurrentSelectionToParts();
                        foreach (Articulation.Part part in currentSelection)
                        {
                            // The first locked part found cancels the whole delete; only that part
                            // shows the locked warning and nothing is deleted.
                            if(part.Locked)
                            {
                                part.partView.HandleLockedEditAttempted();
                                return;
                            }
                        }
                        Articulation.PartDepot.Instance.DeleteAllSelectedParts();
                        // Blocks further keyboard deletes until UIEvent_HideGenericModal arrives.
                        deleteSelectionInProgress = true;
                    }
                }
            }

            // Duplicate
            if ( (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftApple) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.RightApple)) )
            {
                if (Input.GetKeyDown(KeyCode.D))
                {
                    if (StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count > 0)
                    {
                        List<Articulation.Part> currentSelection = SelectionUtil.CurrentSelectionToParts();
                        foreach (Articulation.Part part in currentSelection)
                        {
                            // As with delete, any locked part stops the duplicate and shows the
                            // warning on that part.
                            if (part.Locked)
                            {
                                part.partView.HandleLockedEditAttempted();
                                return;
                            }
                        }
                        Articulation.PartDepot.Instance.HandleDuplicateSelectedParts();
                    }
                }
            }
        }

        /// <summary>
        /// Enables the gizmo queued by GetDesiredGizmo once, then clears the field, so each new
        /// gizmo is handled by one LateUpdate.
        /// </summary>
        private void LateUpdate()
        {
            if (enableHackGizmo != null)
            {
                enableHackGizmo.SetEnabled(true);
                enableHackGizmo = null;
            }
        }
        #endregion

        /// <summary>
        /// Requests jog parameters from PartDepot that exclude the given animatables, or none when
        /// null is passed. It hooks IK chain updates onto the jog and sends it.
        /// </summary>
        void JogAllAnimatablesToHome(List<IAnimatable> animatablesAndSubanimatablesToIgnore = null)
        {
            if (animatablesAndSubanimatablesToIgnore == null)
            {
                animatablesAndSubanimatablesToIgnore = new List<IAnimatable>();
            }
            Jogger.JogParams jogToHomeParams = Articulation.PartDepot.Instance.GetJogToHomeParams(animatablesAndSubanimatablesToIgnore);

            // The IK chain list is taken once, at call time; chains added while the jog runs are
            // not repositioned.
            List<IKChain> allIKChains = Articulation.PartDepot.Instance.GetParts<IKChain>();
            // On every jog step and again on completion, each IK chain view is moved to follow its
            // target.
            jogToHomeParams.onUpdate += (long l) =>
            {
                foreach (IKChain chain in allIKChains)
                {
                    (chain.partView as IKChainView).UpdatePositionToTarget();
                }
            };

            jogToHomeParams.onComplete += (bool complete) =>
            {
                foreach (IKChain chain in allIKChains)
                {
                    (chain.partView as IKChainView).UpdatePositionToTarget();
                }
            };

            Jogger.SendJog(jogToHomeParams);
        }
    }
}
