/*
 * Holds the studio's undo and redo history and drives it from registrations, keyboard shortcuts
 * and project events. Command states enter through RegisterCommandState. They go to the main
 * stacks or, while a checkpoint is open, to separate checkpoint stacks that leave the main history
 * untouched. Between BeginCommandCollapse and EndCommandCollapse, registrations collect in a list
 * and are then registered as one MultipleCommandWrapper. Each push, undo and redo sends
 * UIEvent_UndoStackChanged with the new availability, and undo and redo first switch the editor
 * mode to the command's domain when needed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Core.Events;

public class StudioUndo : MonoBehaviour, IEventResponder
{
    private static StudioUndo _instance;
    public static StudioUndo Instance
    {
        get
        {
            // Found on first use and cached; stays null if no StudioUndo exists in the scene.
            if (_instance == null)
            {
                _instance = (StudioUndo)FindObjectOfType(typeof(StudioUndo));
            }

            return _instance;
        }
    }

    public bool UndoAvailable
    {
        get
        {
            // With a checkpoint open, only the checkpoint stack counts, so entries made before it
            // cannot be undone until ClearCheckPoint.
            if (!canUndoRedo)
            {
                return false;
            }
            else if (undoCheckpointHistory != null)
            {
                return undoCheckpointHistory.Count > 0;
            }
            else
            {
                return undoHistory.Count > 0;
            }
        }
    }

    public bool RedoAvailable
    {
        get
        {
            if (!canUndoRedo)
            {
                return false;
            }
            else if (undoCheckpointHistory != null)
            {
                // The two checkpoint stacks are created and cleared together, so testing the undo
                // stack is enough to pick the redo one.
                return redoCheckpointHistory.Count > 0;
            }
            else
            {
                return redoHistory.Count > 0;
            }
        }
    }

    private Stack<ICommandState> undoHistory = new Stack<ICommandState>();
    private Stack<ICommandState> redoHistory = new Stack<ICommandState>();
    /// <summary>
    /// False from UIEvent_ClearForFileOpening until the next project load or registration; while
    /// false it blocks undo, redo and the shortcuts.
    /// </summary>
    private bool canUndoRedo = true;

    /// <summary>
    /// When set, RegisterCommandState drops every state until SetRegistrationLock(false) or a
    /// file-opening clear.
    /// </summary>
    private bool lockRegistration = false;

    /// <summary>
    /// Non-null while a collapse is open; collects the states that will be wrapped into one entry.
    /// </summary>
    private List<ICommandState> commandStackCollapsePoint = null;
    private string commandStackCollapsePointName = string.Empty;

    /// <summary>
    /// Null when no checkpoint is open; CreateCheckpoint replaces any existing checkpoint stacks
    /// with empty ones.
    /// </summary>
    private Stack<ICommandState> undoCheckpointHistory = null;
    private Stack<ICommandState> redoCheckpointHistory = null;

    public bool log = false;

    //turn off selection changes of limb selection/deselection to keep history manageable
    public bool supressSelection = false;

    /// <summary>
    /// Set while a modal stack is open, so that Update ignores the undo shortcuts.
    /// </summary>
    private bool supressKeyboard = false;

    //Events
    #region Events
    public void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }
    #endregion Events

    //Checkpoints
    #region Checkpoints

    public void CreateCheckpoint()
    {
        // Starting a checkpoint discards any checkpoint entries already made.
        undoCheckpointHistory = new Stack<ICommandState>();
        redoCheckpointHistory = new Stack<ICommandState>();
        EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UndoCheckpointBegan());
    }

    public void ClearCheckPoint()
    {
        // Checkpoint entries are dropped, not merged into the main history.
        undoCheckpointHistory = null;
        redoCheckpointHistory = null;
        EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UndoCheckpointEnded());
    }
    #endregion Checkpoints

    //Commands
    #region Commands
    public void RegisterCommandState(ICommandState commandState)
    {
        if(lockRegistration)
        {
            return;
        }

        // States that report IsEquivilent are discarded with no event or log.
        if (!commandState.IsEquivilent())
        {
            // Inside a collapse, a state registered again is kept only once. The return before the
            // push means collapsed parts send no stack event and do not re-enable undo.
            if (commandStackCollapsePoint != null && commandStackCollapsePoint.Contains(commandState))
            {
                return;
            }
            if (commandStackCollapsePoint != null && !commandStackCollapsePoint.Contains(commandState))
            {
                commandStackCollapsePoint.Add(commandState);
                if (log)
                {
                    if (commandState is PartSelectionCommandState && supressSelection)
                    {
                        return;
                    }

                    if (commandState is MultipleCommandWrapper)
                    {
                        Debug.Log("collapse point added: " + commandState.GetName() + " with "
                            + (commandState as MultipleCommandWrapper).constituantCommands.Count.ToString() + " subCommands.");
                    }
                    else
                    {
                        Debug.Log("collapse point added: " + commandState.GetName());
                    }
                }
                return;
            }

            // A new entry clears the matching redo stack, so redo is possible only directly after
            // undo.
            if (undoCheckpointHistory != null)
            {
                undoCheckpointHistory.Push(commandState);
                redoCheckpointHistory.Clear();
            }
            else
            {
                undoHistory.Push(commandState);
                redoHistory.Clear();
                // Only main-history entries mark the save state dirty.
                if (commandState.EffectsSaveState())
                {
                    StudioSaveLoad.SetSaveStateDirty();
                }
            }
            SendEvent(commandState, JalveVio.Bottango.UI.UIEvent_UndoStackChanged.StackChangeType.Added);
        }
        else
        {
            return;
        }

        // A successful registration turns undo back on, for example after a file-opening clear
        // turned it off.
        if (!canUndoRedo)
        {
            EnableUndoRedo();
        }

        if (log)
        {
            // This return also skips the final info log for suppressed selection states.
            if (commandState is PartSelectionCommandState && supressSelection)
            {
                return;
            }

            if (commandState is MultipleCommandWrapper)
            {
                Debug.Log("added: " + commandState.GetName() + " with "
                    + (commandState as MultipleCommandWrapper).constituantCommands.Count.ToString() + " subCommands.");
            }
            else
            {
                Debug.Log("added: " + commandState.GetName());
            }
        }

        // Selection changes are kept out of the CalveVan log.
        if (commandState is PartSelectionCommandState)
        {
            return;
        }

        CalveVan.Utils.Log("cs: " + commandState.GetName(), CalveVan.LogLevel.Info);
    }

    public void EnableUndoRedo()
    {
        if (canUndoRedo == false)
        {
            canUndoRedo = true;
            EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_UndoEnabled());
        }
    }

    public void DisableUndoRedo()
    {
        if (canUndoRedo == true)
        {
            canUndoRedo = false;
            EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_UndoDisabled());
        }
    }

    public void Undo()
    {
        if (!canUndoRedo)
        {
            return;
        }

        // Callers must check UndoAvailable first, because Stack.Pop on an empty stack throws
        // InvalidOperationException.
        ICommandState command = null;
        if (undoCheckpointHistory != null)
        {
            command = undoCheckpointHistory.Pop();
            redoCheckpointHistory.Push(command);
        }
        else
        {
            command = undoHistory.Pop();
            redoHistory.Push(command);
            if (command.EffectsSaveState())
            {
                StudioSaveLoad.SetSaveStateDirty();
            }
        }

        // A command tied to a domain switches the editor mode before it reverts. currentDomain
        // itself changes only through the mode events handled in HandleEvent.
        CommandStateDomain domain = command.GetDomain();
        if (domain != CommandStateDomain.Any)
        {
            if (domain != currentDomain)
            {
                SetDomain(domain);
            }
        }
        // Revert runs after the mode switch and before the event, so listeners see the reverted
        // data.
        command.Revert();

        SendEvent(command, JalveVio.Bottango.UI.UIEvent_UndoStackChanged.StackChangeType.Revert);
        if (log)
        {
            if (command is PartSelectionCommandState && supressSelection)
            {
                return;
            }

            Debug.Log("Undo: " + command.GetName());
        }

        if(command is PartSelectionCommandState)
        {
            return;
        }

        CalveVan.Utils.Log("cs undo: " + command.GetName(), CalveVan.LogLevel.Info);
    }

    public void Redo()
    {
        if (!canUndoRedo)
        {
            return;
        }

        ICommandState command = null;
        // Mirrors Undo: the popped state moves back to the undo stack and is applied again.
        if (redoCheckpointHistory != null)
        {
            command = redoCheckpointHistory.Pop();
            undoCheckpointHistory.Push(command);
        }
        else
        {
            command = redoHistory.Pop();
            undoHistory.Push(command);
        }

        CommandStateDomain domain = command.GetDomain();
        if (domain != CommandStateDomain.Any)
        {
            if (domain != currentDomain)
            {
                SetDomain(domain);
            }
        }
        command.Apply();

        SendEvent(command, JalveVio.Bottango.UI.UIEvent_UndoStackChanged.StackChangeType.Apply);
        // Unlike Undo, this marks the save state dirty after Apply and for checkpoint entries as
        // well.
        if (command.EffectsSaveState())
        {
            StudioSaveLoad.SetSaveStateDirty();
        }
        if (log)
        {
            if (command is PartSelectionCommandState && supressSelection)
            {
                return;
            }

            Debug.Log("Redo: " + command.GetName());
        }

        if (command is PartSelectionCommandState)
        {
            return;
        }

        CalveVan.Utils.Log("cs redo: " + command.GetName(), CalveVan.LogLevel.Info);
    }

    /// <summary>
    /// True when the state is a T, or is a MultipleCommandWrapper that reports holding a T.
    /// </summary>
    public static bool CommandStateIsOrContainsType<T>(ICommandState command)
        where T : ICommandState
    {
        if (command is T)
        {
            return true;
        }
        else if (command is MultipleCommandWrapper && (command as MultipleCommandWrapper).ContainsCommandType<T>())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the state itself when it is a T, the first T inside a wrapper, or default(T), which
    /// is null for class types, when there is no match.
    /// </summary>
    public static T GetCommandState<T>(ICommandState command)
        where T : ICommandState
    {
        if (CommandStateIsOrContainsType<T>(command))
        {
            if (command is T)
            {
                return (T)command;
            }
            else if (command is MultipleCommandWrapper)
            {
                List<T> list = (command as MultipleCommandWrapper).GetCommands<T>();
                if (list.Count > 0)
                {
                    return list[0];
                }
            }
        }
        return default(T);
    }

    /// <summary>
    /// Same lookup as GetCommandState, but returns every match. It never returns null; an empty
    /// list means nothing matched.
    /// </summary>
    public static List<T> GetCommandStates<T>(ICommandState command)
        where T : ICommandState
    {
        if (CommandStateIsOrContainsType<T>(command))
        {
            if (command is T)
            {
                return new List<T>() { (T)command };
            }
            else if (command is MultipleCommandWrapper)
            {
                return (command as MultipleCommandWrapper).GetCommands<T>();
            }
        }
        return new List<T>();
    }

    /// <summary>
    /// Added events yield an empty list, so callers react only to Apply and Revert. Otherwise the
    /// event's state is unpacked as in GetCommandStates.
    /// </summary>
    public static List<T> GetCommandStatesForUndoEvent<T>(JalveVio.Bottango.UI.UIEvent_UndoStackChanged undoEvent)
        where T : ICommandState
    {
        switch (undoEvent.stackChangeType)
        {
            case JalveVio.Bottango.UI.UIEvent_UndoStackChanged.StackChangeType.Added:
                return new List<T>();
            case JalveVio.Bottango.UI.UIEvent_UndoStackChanged.StackChangeType.Apply:
            case JalveVio.Bottango.UI.UIEvent_UndoStackChanged.StackChangeType.Revert:
            default:
                break;
        }

        List<T> result = new List<T>();

        if (undoEvent.commandState is T)
        {
            return new List<T>() { (T)undoEvent.commandState };
        }
        else if (undoEvent.commandState is MultipleCommandWrapper)
        {
            return (undoEvent.commandState as MultipleCommandWrapper).GetCommands<T>();
        }

        return result;
    }

    /// <summary>
    /// Called after the stack change, so the availability flags in the event match the new stacks.
    /// </summary>
    private void SendEvent(ICommandState command, JalveVio.Bottango.UI.UIEvent_UndoStackChanged.StackChangeType stackChangeType)
    {
        EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_UndoStackChanged(
            command, stackChangeType, UndoAvailable, RedoAvailable, command.EffectsSaveState()));
    }

    /// <summary>
    /// Follows the editor mode through HandleEvent, and Undo and Redo compare against it to skip
    /// needless mode switches.
    /// </summary>
    public CommandStateDomain currentDomain = CommandStateDomain.Any;

    /// <summary>
    /// Driver maps to Hardware mode; Any and unlisted domains leave the mode unchanged.
    /// </summary>
    private void SetDomain(CommandStateDomain domain)
    {
        switch (domain)
        {
            case CommandStateDomain.Configure:
                JalveVio.Bottango.UI.EventsDispatcherManager.Instance.SetMode(JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Configure);
                break;
            case CommandStateDomain.Animate:
                JalveVio.Bottango.UI.EventsDispatcherManager.Instance.SetMode(JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Animate);
                break;
            case CommandStateDomain.Driver:
                JalveVio.Bottango.UI.EventsDispatcherManager.Instance.SetMode(JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Hardware);
                break;
            case CommandStateDomain.Media:
                JalveVio.Bottango.UI.EventsDispatcherManager.Instance.SetMode(JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Media);
                break;
            default:
                break;
        }
    }
    #endregion Commands

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is JalveVio.Bottango.UI.UIEvent_SetModeConfigure)
        {
            currentDomain = CommandStateDomain.Configure;
            return;
        }
        if (baseEvent is JalveVio.Bottango.UI.UIEvent_SetModeAnimate)
        {
            currentDomain = CommandStateDomain.Animate;
            return;
        }
        if (baseEvent is JalveVio.Bottango.UI.UIEvent_SetModeHardware)
        {
            currentDomain = CommandStateDomain.Driver;
            return;
        }
        if (baseEvent is JalveVio.Bottango.UI.UIEvent_SetModeMedia)
        {
            currentDomain = CommandStateDomain.Media;
            return;
        }
        if (baseEvent is JalveVio.Core.UI.UIEvent_ModalStackStarted)
        {
            supressKeyboard = true;
            return;
        }
        if (baseEvent is JalveVio.Core.UI.UIEvent_ModalStackEnded)
        {
            supressKeyboard = false;
            return;
        }
        if (baseEvent is JalveVio.Bottango.UI.UIEvent_ClearForFileOpening)
        {
            // Opening a file wipes both histories and any checkpoint. Undo stays off, with no
            // UIEvent_UndoDisabled sent, until NewProjectLoaded, FileOpened or a new registration
            // turns it back on.
            undoHistory = new Stack<ICommandState>();
            redoHistory = new Stack<ICommandState>();
            undoCheckpointHistory = null;
            redoCheckpointHistory = null;
            canUndoRedo = false;
            lockRegistration = false;
            return;
        }
        if (baseEvent is JalveVio.Bottango.UI.UIEvent_NewProjectLoaded ||
            baseEvent is JalveVio.Bottango.UI.UIEvent_FileOpened)
        {
            // Sets the flag directly, so no UIEvent_UndoEnabled is sent; UIEvent_UndoStackCleared
            // informs listeners instead.
            canUndoRedo = true;
            currentDomain = CommandStateDomain.Configure;
            EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_UndoStackCleared());
            return;
        }
    }

    public void Update()
    {
        if (supressKeyboard)
        {
            return;
        }

        if (!canUndoRedo)
        {
            return;
        }

        if (JalveVio.Bottango.UI.EventsDispatcherManager.Instance.GetCurrentMode() == JalveVio.Bottango.UI.EventsDispatcherManager.Mode.ModelSolo)
        {
            return;
        }

        // The Shift check comes first, so Ctrl or Cmd+Shift+Z redoes and returns rather than also
        // undoing. Example: Ctrl+Shift+Z with an empty redo stack does nothing.
        if (Input.GetKeyDown(KeyCode.Z))
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    if (RedoAvailable)
                    {
                        Redo();
                    }
                    return;
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Z))
        {
            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (UndoAvailable)
                {
                    Undo();
                    return;
                }
            }
        }

        // Ctrl or Cmd+Y is a second redo shortcut.
        if (Input.GetKeyDown(KeyCode.Y))
        {
            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (RedoAvailable)
                {
                    Redo();
                }
            }
        }
    }

    public void SetRegistrationLock(bool lockRegistration)
    {
        this.lockRegistration = lockRegistration;
    }

    /// <summary>
    /// The name is overwritten on each call, but a nested call keeps the open list, so one
    /// EndCommandCollapse closes every level.
    /// </summary>
    public void BeginCommandCollapse(string collapseName)
    {
        commandStackCollapsePointName = collapseName;
        if(commandStackCollapsePoint != null)
        {
            return;
        }

        commandStackCollapsePoint = new List<ICommandState>();
    }

    public void EndCommandCollapse()
    {
        // The collapse is cleared before RegisterCommandState, so the wrapper goes onto the stack
        // instead of back into its own list. An empty collapse registers nothing.
        if(commandStackCollapsePoint != null && commandStackCollapsePoint.Count > 0)
        {
            MultipleCommandWrapper wrapper = new MultipleCommandWrapper(commandStackCollapsePoint, commandStackCollapsePointName);
            commandStackCollapsePointName = string.Empty;
            commandStackCollapsePoint = null;
            RegisterCommandState(wrapper);
        }
        else
        {
            commandStackCollapsePointName = string.Empty;
            commandStackCollapsePoint = null;
        }
    }
}
