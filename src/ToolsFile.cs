/*
 * Keeps the toolbar's file area current: the project file name, which of the saved or unsaved-work
 * save icons shows, and the project-type colours of the open, save and unsaved buttons. Awake
 * reads the starting state from StudioSaveLoad and registers for events. HandleEvent then updates
 * the area from file, undo and save-state events. The button handlers clear the UI selection
 * before calling into StudioSaveLoad.
 */
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IOPath = System.IO.Path;

public class ToolsFile : MonoBehaviour, IEventResponder
{
    [SerializeField] private TextMeshProUGUI fileName;
    [SerializeField] private GameObject saveImage;
    [SerializeField] private GameObject saveUnsavedWorkImage;
    [SerializeField] private Button openButton;
    [SerializeField] private Button saveButton;
    [SerializeField] private Button unsavedButton;
    [SerializeField] private ToolsPanel toolsPanel;

    /// <summary>
    /// Stays registered from Awake until destroy, including while the object is disabled.
    /// </summary>
    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
        // The icons are first reset to the saved look and then overwritten from UnsavedChanged, so
        // exactly one of the two ends active.
        saveImage.SetActive(true);
        saveUnsavedWorkImage.SetActive(false);

        saveImage.SetActive(!StudioSaveLoad.UnsavedChanged);
        saveUnsavedWorkImage.SetActive(StudioSaveLoad.UnsavedChanged);
        // Without a file path the label keeps its current text; otherwise it shows the file name
        // without folder or extension, so C:/work/demo.xyz gives demo.
        if (StudioSaveLoad.FilePathExists)
        {
            fileName.text = IOPath.GetFileNameWithoutExtension(StudioSaveLoad.FilePath);
        }
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// Event types are tested in order, and at most one branch runs per event.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_FileSaved fileSavedEvent)
        {
            fileName.text = fileSavedEvent.fileName;
            saveImage.SetActive(true);
            saveUnsavedWorkImage.SetActive(false);
        }
        else if (baseEvent is UIEvent_FileOpened fileOpenedEvent)
        {
            fileName.text = fileOpenedEvent.fileName;
            saveImage.SetActive(true);
            saveUnsavedWorkImage.SetActive(false);
            // Opening refreshes the colours from ProjectDefaults; saving leaves them as they are.
            UpdateColors();
        }
        else if (baseEvent is UIEvent_ClearForFileOpening)
        {
            fileName.text = "Untitled Project";
        }
        else if (baseEvent is UIEvent_UndoStackChanged undoEvent)
        {
            // Only undo changes flagged as affecting write status switch to the unsaved look; this
            // branch never restores the saved look.
            if (undoEvent.effectsWriteStatus)
            {
                saveImage.SetActive(false);
                saveUnsavedWorkImage.SetActive(true);
            }
        }
        else if (baseEvent is UIEvent_SaveStateDirty)
        {
            // Reads the real flag instead of assuming the project is dirty, so this event can also
            // bring back the saved look.
            saveImage.SetActive(!StudioSaveLoad.UnsavedChanged);
            saveUnsavedWorkImage.SetActive(StudioSaveLoad.UnsavedChanged);
        }
        else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_BoltToStudioConversion)
        {
            UpdateColors();
        }
    }

    /// <summary>
    /// Picks studio or bolt colours from ProjectDefaults.Instance.StudioProject. ColorBlock is a
    /// struct, so each block is copied, changed and assigned back for the disabled colour to apply,
    /// while the image colour sets the enabled look.
    /// </summary>
    private void UpdateColors()
    {
        fileName.color = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorEnabled : toolsPanel.boltColorEnabled;

        ColorBlock openColors = openButton.colors;
        openColors.disabledColor = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorDisabled : toolsPanel.boltColorDisabled;
        openButton.colors = openColors;
        openButton.image.color = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorEnabled : toolsPanel.boltColorEnabled;

        ColorBlock saveColors = saveButton.colors;
        saveColors.disabledColor = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorDisabled : toolsPanel.boltColorDisabled;
        saveButton.colors = saveColors;
        saveButton.image.color = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorEnabled : toolsPanel.boltColorEnabled;

        ColorBlock unsavedColors = unsavedButton.colors;
        unsavedColors.disabledColor = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorDisabled : toolsPanel.boltColorDisabled;
        unsavedButton.colors = unsavedColors;
        unsavedButton.image.color = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorEnabled : toolsPanel.boltColorEnabled;
    }

    public void HandleSaveClicked()
    {
        // Deselects the clicked button so it does not keep the selected highlight.
        EventSystem.current.SetSelectedGameObject(null);
        // Holding either Shift key passes true to SerializeProject.
        StudioSaveLoad.SerializeProject(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
    }

    public void HandleOpenClicked()
    {
        EventSystem.current.SetSelectedGameObject(null);
        StudioSaveLoad.OpenAProject();
    }


}
