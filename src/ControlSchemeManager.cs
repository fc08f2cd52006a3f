/*
 * Keeps the list of control schemes, tracks which one is active, and holds one live control-map
 * edit session at a time. Start creates an empty list and subscribes to the event bus and to input
 * device changes, and OnDestroy undoes both. Loading replaces the list through
 * RestoreControlSchemes, while create, duplicate and delete change it in place and broadcast UI
 * events so views can refresh. Input device changes, API server events and controller status
 * events all fan out to each scheme's HandleDeviceStateChange. Practice, BeginAddControl or
 * SettingsMap start an edit session, Update ticks it each frame, and mode, file or completion
 * events end it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.InputSystem;


public class ControlSchemeManager : MonoBehaviour, IEventResponder
{
    static ControlSchemeManager _instance;
    /// <summary>
    /// Finds the scene object on first access and caches it. It returns null while no such object
    /// exists.
    /// </summary>
    public static ControlSchemeManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ControlSchemeManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// May be null. SetActiveControlScheme keeps each scheme's lastSelected flag in step with this
    /// value, but restore and file clearing set it directly.
    /// </summary>
    public ControlScheme activeControlScheme {get; private set;}
    public List<ControlScheme> controlSchemes { get; private set; }

    /// <summary>
    /// Non-null only while an edit session runs. Update forwards frames to it, and HandleEvent
    /// disposes of it and clears it.
    /// </summary>
    public LiveControlMapEditInstance editInstance;

    private void Start()
    {
        // The list is created here, so any call that reaches controlSchemes before Start runs
        // finds it null.
        controlSchemes = new List<ControlScheme>();
        EventsManager.Instance.RegisterResponder(this, true);
        InputSystem.onDeviceChange += OnDeviceChange;
    }

    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // Check for disconnected, added, and reconnected
        if (change == InputDeviceChange.Disconnected || change == InputDeviceChange.Added || change == InputDeviceChange.Reconnected)
        {
            foreach (ControlScheme controlScheme in controlSchemes)
            {
                controlScheme.HandleDeviceStateChange();
            }
        }
    }

    private void OnDestroy()
    {
        // The event manager may already be destroyed during teardown, so unregistering is guarded.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
        InputSystem.onDeviceChange -= OnDeviceChange;
    }

    /// <summary>
    /// Stores the caller's list itself as the scheme list. Every scheme is initialised first, then
    /// the first one flagged lastSelected becomes active. If none is flagged, activeControlScheme
    /// keeps its previous value.
    /// </summary>
    public void RestoreControlSchemes(List<ControlScheme> controlSchemes)
    {
        this.controlSchemes = controlSchemes;

        foreach (var controlScheme in controlSchemes)
        {
            controlScheme.InitAsRestored();
        }

        if (controlSchemes.Count > 0)
        {
            foreach (var controlScheme in controlSchemes)
            {
                if (controlScheme.lastSelected)
                {
                    activeControlScheme = controlScheme;
                    break;
                }
            }
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            // Clearing for a file open discards any edit without keeping it and sends no
            // editing-ended event.
            case JalveVio.Bottango.UI.UIEvent_ClearForFileOpening:
                activeControlScheme = null;
                controlSchemes = new List<ControlScheme>();
                if (editInstance != null)
                {
                    editInstance.Dispose(false);
                    editInstance = null;
                }
                break;
            // Leaving for another mode cancels the edit, and announces that editing ended only
            // when a session was actually running.
            case JalveVio.Bottango.UI.UIEvent_SetModeConfigure:
            case JalveVio.Bottango.UI.UIEvent_SetModeHardware:
            case JalveVio.Bottango.UI.UIEvent_SetModeMedia:
                if (editInstance != null)
                {
                    editInstance.Dispose(false);
                    editInstance = null;
                    EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ControlMapEditingEnded());
                }
                break;
            case JalveVio.Bottango.UI.UIEvent_ControlMapConfigurationCompleted:
                if (editInstance != null)
                {
                    // This is the only path that passes true, which keeps the edits; the cancel
                    // paths above pass false.
                    editInstance.Dispose(true);
                    editInstance = null;

                    // jog playback to the current playtime
                    JalveVio.Bottango.Articulation.AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(false, true, null);
                }
                break;
            // A change in API server state, or in a driver's status (which a closed-loop input's
            // effector depends on), rechecks devices the same way an input device change does.
            case JalveVio.Bottango.UI.UIEvent_APIServerLiveChanged:
            case JalveVio.Bottango.UI.UIEvent_ControllerStatusChanged:
                foreach (var controlScheme in controlSchemes)
                {
                    controlScheme.HandleDeviceStateChange();
                }
                break;
            default:
                break;
        }

    }

    public ControlScheme CreateNewControlScheme()
    {
        // The new scheme is appended to the end of the list but is not made active.
        ControlScheme newControlScheme = new ControlScheme("New Control Scheme");
        controlSchemes.Add(newControlScheme);
        EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ControlSchemeCreated());
        return newControlScheme;
    }

    /// <summary>
    /// Passing null leaves no active scheme. The event and the dirty save state fire on every call,
    /// even when the same scheme is passed again.
    /// </summary>
    public void SetActiveControlScheme(ControlScheme controlScheme)
    {
        // The old scheme's flag is cleared first, so only one scheme is left flagged through this
        // path.
        if (activeControlScheme != null)
        {
            activeControlScheme.lastSelected = false;
        }
        activeControlScheme = controlScheme;
        if (activeControlScheme != null)
        {
            activeControlScheme.lastSelected = true;
        }
        EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ActiveControlSchemeChanged());

        StudioSaveLoad.SetSaveStateDirty();
    }

    public void Update()
    {
        if (editInstance != null)
        {
            editInstance.Update();
        }
    }

    /// <summary>
    /// Picks a neighbour before removing the scheme: the previous one, or the next one when the
    /// first is deleted. For [A,B,C], deleting A gives B, deleting B gives A, and deleting C gives
    /// B. A lone scheme gives null.
    /// </summary>
    public void DeleteControlScheme(ControlScheme scheme)
    {
        if (controlSchemes.Contains(scheme))
        {
            bool wasActive = activeControlScheme == scheme;
            ControlScheme nextScheme = null;

            if (controlSchemes.Count > 1)
            {
                // The index is taken before Remove, so it still refers to the list as it was.
                int deletedIndex = controlSchemes.IndexOf(scheme);

                if (deletedIndex == 0)
                {
                    deletedIndex++;
                }
                else
                {
                    deletedIndex--;
                }

                nextScheme = controlSchemes[deletedIndex];
            }

            controlSchemes.Remove(scheme);
            EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ControlSchemeRemoved());

            // The neighbour is used only when the deleted scheme was active; otherwise the active
            // scheme stays as it is.
            if (wasActive)
            {
                SetActiveControlScheme(nextScheme);
            }
        }
        else
        {
            Debug.LogError("Invalid control scheme deleted: " + scheme.name);
        }
    }

    /// <summary>
    /// The clone is appended and made active, so a created event is followed by an active-changed
    /// event.
    /// </summary>
    public ControlScheme DuplicateControlScheme(ControlScheme scheme)
    {
        ControlScheme newControlScheme = scheme.Clone();
        controlSchemes.Add(newControlScheme);
        EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ControlSchemeCreated());
        SetActiveControlScheme(newControlScheme);
        return newControlScheme;
    }

    public void Practice()
    {
        // Each start method makes a new session and overwrites the field.
        editInstance = new LiveControlMapEditInstance();
        editInstance.Practice();
    }

    public void BeginAddControl(ControlScheme selected)
    {
        editInstance = new LiveControlMapEditInstance();
        editInstance.rebindingParentScheme = selected;
        editInstance.BeginAddControl(selected);
    }

    public void SettingsMap(ILiveControlMap map)
    {
        editInstance = new LiveControlMapEditInstance();
        // Uses the active scheme as the parent, where BeginAddControl takes the scheme as an
        // argument.
        editInstance.rebindingParentScheme = activeControlScheme;
        editInstance.rebindingControlMap = map;
        editInstance.SettingsMap(map);
    }

    public void RebindInputOnMapAndBindingIndex(ILiveControlMap map, int bindingIndexOnBind)
    {
        // Does nothing when no edit session is running.
        if (editInstance != null)
        {
            editInstance.RebindInputOnMapAndBindingIndex(map, bindingIndexOnBind);
        }
    }

    public void RebindInputOnMapAndBindingIndex(ILiveControlMap subMap)
    {
        if (editInstance != null)
        {
            // This overload always rebinds binding index 0.
            editInstance.RebindInputOnMapAndBindingIndex(subMap, 0);
        }
    }

}
