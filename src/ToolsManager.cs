/*
 * Holds the active transform tool, space, pivot and child lock, changes them from keyboard
 * shortcuts, and sends an event on each change. Update reads keys only when no input field is
 * focused, the mode and selection allow handles, and no indication, control-map editing, offset
 * editing, pose setting or open file browser blocks input. HandleEvent keeps those blocking flags
 * current from UI events. Selection changes can clear child lock, force the View tool in Bolt
 * projects and unlock handles.
 */
using RTG;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;


public class ToolsManager : MonoBehaviour, IEventResponder
{
    #region Tools, Spaces and Pivots
    public enum Tool
    {
        View,
        Move,
        Scale,
        Rotate,
        OffsetMove,
        OffsetRotation
    }

    public enum Space
    {
        Local,
        Global
    }

    public enum Pivot
    {
        Group,
        Local,
    }
    #endregion

    /// <summary>
    /// Set while the file browser is open or a target pose is being set.
    /// </summary>
    private bool supressKeyboard = false;

    private static ToolsManager _instance;
    public static ToolsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ToolsManager>();
            }
            return _instance;
        }
    }
    
    /// <summary>
    /// Cleared here when a new project loads or a file opens.
    /// </summary>
    public bool graphViewportClickLocked = false;

    /// <summary>
    /// True only after UIEvent_SetModeConfigure; any other mode event clears it.
    /// </summary>
    private bool inConfigure = false;
    private bool settingOffset = false;
    private bool settingPose = false;
    private bool indicating = false;
    private bool binding = false;
    /// <summary>
    /// Set while a joint offset other than Home is being edited; every selection change clears it.
    /// </summary>
    private bool lockHandles = false;

    public void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnPartSelectionChanged;
    }

    public void Start()
    {
        // activeTool starts as View, the enum default, so this call sends a ToolChanged event;
        // activeSpace already starts as Local, so SetActiveSpace returns without sending one.
        SetActiveTool(Tool.Move);
        SetActiveSpace(Space.Local);
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }

        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnPartSelectionChanged;
        }
    }

    public Tool activeTool { get; private set; }
    public Space activeSpace { get; private set; }
    public bool childLockActive { get; private set; }
    public Pivot activePivot { get; private set; }

    public GizmoSpace GetActiveSpace()
    {
        if (activeSpace == Space.Local)
        {
            return GizmoSpace.Local;
        }
        else
        {
            return GizmoSpace.Global;
        }
    }

    void Update()
    {
        if (InputFieldSelectionHelper.AnyInputFieldSelected())
        {
            return;
        }

        // Outside Configure mode, shortcuts work only in Animate mode with exactly one IK chain
        // selected and nothing else.
        if (!inConfigure)
        {
            bool correctModeWithHandles = false;
            if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate &&
                StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is IKChain)
            {
                correctModeWithHandles = true;
            }
            if (!correctModeWithHandles)
            {
                return;
            }
        }
        if (settingOffset)
        {
            return;
        }
        if (indicating)
        {
            return;
        }
        if (lockHandles)
        {
            return;
        }
        if (settingPose)
        {
            return;
        }
        if (binding)
        {
            return;
        }
        if (supressKeyboard)
        {
            return;
        }

        // In Bolt projects, shortcuts also need a single selected ReferenceMedia.
        if (ProjectDefaults.Instance.BoltProject)
        {
            if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is not ReferenceMedia)
            {
                return;
            }
        }

        // Keys are checked in Q, W, E, R order, so if several are pressed in one frame the last
        // one wins and only one ToolChanged event is sent.
        bool toolChanged = false;

        // View
        if (Input.GetKeyDown(KeyCode.Q) && activeTool != Tool.View)
        {
            activeTool = Tool.View;
            toolChanged = true;
        }
        // Move
        if (Input.GetKeyDown(KeyCode.W) && activeTool != Tool.Move)
        {
            activeTool = Tool.Move;
            toolChanged = true;
        }
        // Rotate
        if (Input.GetKeyDown(KeyCode.E) && activeTool != Tool.Rotate)
        {
            activeTool = Tool.Rotate;
            toolChanged = true;
        }
        // Scale
        if (Input.GetKeyDown(KeyCode.R) && activeTool != Tool.Scale)
        {
            activeTool = Tool.Scale;
            toolChanged = true;
        }
        if (toolChanged)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ToolChanged(activeTool));
        }


        // Space
        if (StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count > 0
            && Input.GetKeyDown(KeyCode.X))
        {
            // X flips the space only while at least one item is selected.
            if (activeSpace == Space.Local)
            {
                activeSpace = Space.Global;
            }
            else
            {
                activeSpace = Space.Local;
            }
            EventsManager.Instance.SendEvent(new UIEvent_SpaceChanged(activeSpace));
        }

        // Pivot
        if (StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count > 1
            && Input.GetKeyDown(KeyCode.Z))
        {
            // Z flips the pivot only while two or more items are selected.
            if (activePivot == Pivot.Local)
            {
                activePivot = Pivot.Group;
            }
            else
            {
                activePivot = Pivot.Local;
            }
            EventsManager.Instance.SendEvent(new UIEvent_PivotChanged(activePivot));
        }

        // ChildLock
        if (Input.GetKeyDown(KeyCode.Y))
        {
            // Y toggles child lock whatever is selected; OnPartSelectionChanged turns it off when
            // the selection becomes empty.
            SetChildLock(!childLockActive);
        }
    }

    public void SetActiveTool(Tool tool)
    {
        // Setting the current value returns early, so no duplicate event is sent; SetActiveSpace
        // and SetActivePivot work the same way.
        if (activeTool == tool)
        {
            return;
        }
        activeTool = tool;
        EventsManager.Instance.SendEvent(new UIEvent_ToolChanged(activeTool));
    }

    public void SetActiveSpace(Space space)
    {
        if (activeSpace == space)
        {
            return;
        }
        activeSpace = space;
        EventsManager.Instance.SendEvent(new UIEvent_SpaceChanged(activeSpace));
    }

    public void SetActivePivot(Pivot pivot)
    {
        if (activePivot == pivot)
        {
            return;
        }
        activePivot = pivot;
        EventsManager.Instance.SendEvent(new UIEvent_PivotChanged(activePivot));
    }

    public void SetChildLock(bool childLock)
    {
        // Unlike the other setters, this sends its event even when the value does not change.
        childLockActive = childLock;
        EventsManager.Instance.SendEvent(new UIEvent_ChildLockChanged(childLock));
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_SetModeConfigure:
            case UIEvent_SetModeAnimate:
            case UIEvent_SetModeHardware:
            case UIEvent_SetModeMedia:
                // Only Configure mode sets the flag; Animate, Hardware and Media all clear it.
                inConfigure = baseEvent is UIEvent_SetModeConfigure;
                break;
            case UIEvent_BeginIndication indicationEvent:
                indicating = true;
                break;
            case UIEvent_EndIndication indicationEvent:
                indicating = false;
                break;

            case UIEvent_ControlMapEditingBegan stateStarted:
                binding = true;
                break;
            case UIEvent_ControlMapEditingEnded stateEnded:
                binding = false;
                break;

            case UIEvent_JointSelectedOffsetChanged offsetChanged:
                // Handles stay locked while any joint offset target other than Home is being
                // edited.
                if (offsetChanged.jointOffsetTarget != ArticulationJoint.OffsetType.Home)
                {
                    lockHandles = true;
                }
                else
                {
                    lockHandles = false;
                }
                break;

            case UIEvent_FileBrowswerOpened fileManagerOpened:
                supressKeyboard = true;
                break;
            case UIEvent_FileBrowswerClosed fileManagerClosed:
                supressKeyboard = false;
                break;

            case UIEvent_BeginSetTargetPose setTargetBegin:
                // Pose setting blocks shortcuts through both flags; its end event clears
                // supressKeyboard even if the file browser is still open.
                settingPose = true;
                supressKeyboard = true;
                break;
            case UIEvent_EndSetTargetPose setTargetEnd:
                settingPose = false;
                supressKeyboard = false;
                break;

            case UIEvent_NewProjectLoaded projectLoaded:
            case UIEvent_FileOpened fileOpened:
                graphViewportClickLocked = false;
                break;

            default:
                break;
        }
    }

    private void OnPartSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        // Child lock is turned off only when the selection becomes empty.
        if (selectedItems.Count == 0 && childLockActive)
        {
            SetChildLock(false);
        }

        if (ProjectDefaults.Instance.BoltProject)
        {
            // In Bolt projects, any selection other than a lone ReferenceMedia forces the View
            // tool.
            if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is not ReferenceMedia)
            {
                SetActiveTool(Tool.View);
            }
        }

        lockHandles = false;
    }
}
