/*
 * Drives saving for the studio: a timer in Update autosaves every autosaveInterval seconds, Ctrl
 * or Command plus S saves on demand, and quitting trims the autosave. UI events turn the
 * okToAutoSave gate off while a file is being opened, during solo model mode or playback, or after
 * an exception. They turn it back on when a mode is chosen or a project is loaded. On app start it
 * loads whichever project the previous scene left in CrossSceneDataCarrier.
 */
using JalveVio.Bottango;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Core.UI;

/// <summary>
/// Responsible for saving and loading when the file operations are triggered
/// </summary>
public class SaveMonoBehaviour : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private bool allowSimCrash = false;

    [SerializeField]
    private float autosaveInterval = 2f;

    private float timeSinceLastAutoSave = 0;
    private bool okToAutoSave = true;
    private bool exceptionShown = false;

    public void Start()
    {
        EventsManager.Instance.RegisterResponder(this, true);

        Application.wantsToQuit += WantsToQuit;
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    private void Update()
    {
        // The timer keeps running while autosave is off, so if playback stops after more than
        // autosaveInterval has passed (2 seconds by default), the autosave fires on the very next
        // frame.
        timeSinceLastAutoSave += Time.deltaTime;

        if(okToAutoSave && timeSinceLastAutoSave >= autosaveInterval)
        {
            StudioSaveLoad.AutoSave();
            timeSinceLastAutoSave = 0;
        }

        // Manual saving shares the autosave gate, so the shortcut does nothing during playback,
        // solo model mode, file opening or after an exception; whether Alt is held is passed on to
        // SerializeProject.
        if (okToAutoSave && Input.GetKeyDown(KeyCode.S))
        {
            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) ||
                Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                StudioSaveLoad.SerializeProject(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));

        }
    }

    private bool WantsToQuit()
    {
        // exceptionShown is only ever set to true here, so once an exception has been shown the
        // autosave is left untrimmed on quit.
        if (!exceptionShown)
            StudioSaveLoad.TrimAutoSave();

        // Always lets the quit go ahead.
        return true;
    }

    // respond to events
    public void HandleEvent(BaseEvent baseEvent)
    {
        // handle project create/load flow
        if (baseEvent is UIEvent_FileOpened || baseEvent is UIEvent_NewProjectLoaded)
        {
            okToAutoSave = true;
            // Restarting the timer gives a freshly opened project a full interval before its first
            // autosave.
            timeSinceLastAutoSave = 0;
        }
        else if (baseEvent is UIEvent_ClearForFileOpening)
        {
            okToAutoSave = false;
            StudioSaveLoad.TrimAutoSave();
            return;
        }
        else if (baseEvent is UIEvent_ExceptionShown)
        {
            okToAutoSave = false;
            exceptionShown = true;
            return;
        }
        else if (baseEvent is UIEvent_SetModeModelSolo || baseEvent is UIEvent_AnimationBeganPlaying)
        {
            okToAutoSave = false;
            return;
        }
        else if (baseEvent is UIEvent_SetModeConfigure || baseEvent is UIEvent_SetModeHardware || baseEvent is UIEvent_SetModeAnimate || baseEvent is UIEvent_SetModeMedia || baseEvent is UIEvent_AnimationStoppedPlaying)
        {
            okToAutoSave = true;
            return;
        }
        else if (baseEvent is UIEvent_AppStart)
        {
            // A bolt project from the previous scene takes precedence; when one is found, a
            // pending OpenProject entry is not popped.
            CrossSceneData_BoltProject crossSceneData_BoltProject = CrossSceneDataCarrier.Instance.Pop("BoltProject") as CrossSceneData_BoltProject;
            if (crossSceneData_BoltProject != null)
            {
                StudioSaveLoad.DeserializeFromResourcesJSON(crossSceneData_BoltProject.jsonPath, crossSceneData_BoltProject.projectName);
                return;
            }

            CrossSceneData_OpenProject crossSceneData_OpenProject = CrossSceneDataCarrier.Instance.Pop("OpenProject") as CrossSceneData_OpenProject;
            if (crossSceneData_OpenProject != null)
            {
                StudioSaveLoad.DeserializeProjectFromPath(crossSceneData_OpenProject.filePath);
            }
        }
    }
}
