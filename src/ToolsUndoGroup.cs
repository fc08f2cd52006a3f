/*
 * Keeps the undo and redo buttons' interactable state in step with StudioUndo and tints them by
 * project type. Availability is read on enable and on undo-stack or checkpoint events. Both
 * buttons are disabled when the stack is cleared, and project load, open or conversion events
 * recolour them. Clicks call straight into StudioUndo.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class ToolsUndoGroup : MonoBehaviour, IEventResponder
{
    public Button undoButton;
    public Button redoButton;
    [SerializeField] private ToolsPanel toolsPanel;

    /// <summary>
    /// Registered from Awake until destroy, so events update the buttons even while the group is
    /// disabled, and OnEnable re-reads availability anyway.
    /// </summary>
    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }
    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    private void OnEnable()
    {
        undoButton.interactable = StudioUndo.Instance.UndoAvailable;
        redoButton.interactable = StudioUndo.Instance.RedoAvailable;
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Availability is re-read from StudioUndo each time rather than tracked here, so repeated
        // events just produce the same values.
        if(baseEvent is UIEvent_UndoStackChanged || baseEvent is UndoCheckpointBegan || baseEvent is UndoCheckpointEnded)
        {
            undoButton.interactable = StudioUndo.Instance.UndoAvailable;
            redoButton.interactable = StudioUndo.Instance.RedoAvailable;
        }
        else if(baseEvent is UIEvent_UndoStackCleared)
        {
            undoButton.interactable = false;
            redoButton.interactable = false;
        }
        else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened || baseEvent is UIEvent_BoltToStudioConversion)
        {
            UpdateColors();
        }
    }

    /// <summary>
    /// Disabled colour goes through a copied and reassigned ColorBlock, and the enabled colour goes
    /// on the button image, chosen by project type.
    /// </summary>
    private void UpdateColors()
    {
        ColorBlock undoColors = undoButton.colors;
        undoColors.disabledColor = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorDisabled : toolsPanel.boltColorDisabled;
        undoButton.colors = undoColors;
        undoButton.image.color = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorEnabled : toolsPanel.boltColorEnabled;

        ColorBlock redoColors = redoButton.colors;
        redoColors.disabledColor = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorDisabled : toolsPanel.boltColorDisabled;
        redoButton.colors = redoColors;
        redoButton.image.color = ProjectDefaults.Instance.StudioProject ? toolsPanel.studioColorEnabled : toolsPanel.boltColorEnabled;
    }

    public void HandleUndoClicked()
    {
        StudioUndo.Instance.Undo();
    }
    public void HandleRedoClicked()
    {
        StudioUndo.Instance.Redo();
    }
}
