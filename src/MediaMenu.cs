/*
 * Keeps a scrolling list of subcells, one per media track and one per custom model, in sync with
 * the media and model managers. Configure builds the first set of cells from each manager's
 * current media. HandleEvent then adds, removes or re-keys cells as add, remove, path-change, save
 * and undo/redo events arrive. Every cell is cloned from a hidden template and stored in
 * mediaToSubcells by its path, and the event handlers find cells through that dictionary. After
 * each change the menu recomputes the "no media" and "no models" warnings and whether the hardware
 * audio export button should be shown.
 */
using Ixdevia.Builder;
using Crosstales.FB;
using System;
using System.Collections.Generic;
using System.IO;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Bottango;

/// <summary>
/// A menu that lists the project's media tracks and custom models.
/// </summary>
public class MediaMenu : BaseMenu
{
    /// <summary>
    /// Templates are cloned once per entry and stay inactive themselves; AddTrackCell switches one
    /// on only long enough to clone it.
    /// </summary>
    [SerializeField]
    private GameObject mediaTrackSubcellTemplate = null;
    [SerializeField]
    private GameObject customModelSubcellTemplate = null;
    [SerializeField]
    private GameObject noMediaWarning = null;
    [SerializeField]
    private GameObject noModelsWarning = null;
    [SerializeField]
    private GameObject mediaContent = null;
    /// <summary>
    /// In a BoltProject, mediaContent is moved under this object and the models section is hidden.
    /// </summary>
    [SerializeField]
    private GameObject mediaParentBolt = null;
    [SerializeField]
    private GameObject modelsParentStudio = null;
    [SerializeField]
    private GameObject internalImportButton = null;
    /// <summary>
    /// This can be left unassigned; UpdateShowExportButton then does nothing.
    /// </summary>
    [SerializeField]
    private GameObject exportButtonParent = null;
    
    /// <summary>
    /// Holds one subcell per path. Because the key is the path, a path change has to move the entry
    /// to the new key, or later remove events would not find the cell.
    /// </summary>
    private Dictionary<MediaPath, MediaSubcell> mediaToSubcells = new Dictionary<MediaPath, MediaSubcell>();

    public override void Configure() {
        base.Configure();

        // Passing false to SetParent keeps the local layout values, so the content takes its
        // position from the new parent.
        if (ProjectDefaults.Instance.BoltProject) {
            modelsParentStudio.SetActive(false);
            mediaContent.transform.SetParent(mediaParentBolt.transform, false);
        }

        // The templates sit among the cells they spawn, so they are hidden here to keep them from
        // showing as blank entries.
        mediaTrackSubcellTemplate.gameObject.SetActive(false);
        customModelSubcellTemplate.gameObject.SetActive(false);

        foreach (MediaPath path in MediaManager.Instance.GetAllMedia()) {
            AddTrackCell(MediaManager.Instance, path, mediaTrackSubcellTemplate);
        }

        foreach (MediaPath path in CustomModelManager.Instance.GetAllMedia()) {
            AddTrackCell(CustomModelManager.Instance, path, customModelSubcellTemplate);
        }

        // The warnings depend on the managers' counts, not on the dictionary, so they reflect what
        // the managers hold.
        noMediaWarning.SetActive(MediaManager.Instance.GetAllMedia().Count == 0);
        noModelsWarning.SetActive(CustomModelManager.Instance.GetAllMedia().Count == 0);

        internalImportButton.SetActive(false);

        UpdateShowExportButton();
    }


    /// <summary>
    /// Opens a file picker filtered to the combined audio and video extensions and passes any
    /// chosen path to MediaManager. An empty returned path is ignored, and no cell is created here
    /// directly.
    /// </summary>
    public void AddMedia() {
        Action<string> returnFilePath = (string returnedPath) => {
            if (returnedPath != string.Empty) {
                MediaManager.Instance.AddMediaFromPath(new MediaPath(returnedPath), null);
            }
        };

        List<string> extensions = MediaManager.Instance.GetPlatformAudioExtensions(false);
        extensions.AddRange(MediaManager.Instance.GetPlatformVideoExtensions(false));
        ExtensionFilter extensionFilter = new ExtensionFilter("Audio or Video", extensions.ToArray());
        FileBrowserSingleton.Instance.OpenFile("Open File", "", "project", extensionFilter, returnFilePath);
    }

    public void AddCustomModel() {
        Action<string> returnFilePath = (string returnedPath) => {
            if (returnedPath != string.Empty) {
                CustomModelManager.Instance.AddMediaFromPath(new MediaPath(returnedPath), null);
            }
        };

        List<string> extensions = CustomModelManager.Instance.GetPlatformModelExtensions(false);
        ExtensionFilter extensionFilter = new ExtensionFilter("3D Model", extensions.ToArray());
        FileBrowserSingleton.Instance.OpenFile("Open File", "", "project", extensionFilter, returnFilePath);
    }

    /// <summary>
    /// Custom model events do not refresh the export button, because UpdateShowExportButton looks
    /// only at media effectors.
    /// </summary>
    public override void HandleEvent(BaseEvent baseEvent) {
        base.HandleEvent(baseEvent);

        switch (baseEvent) {
            case UIEvent_MediaEffectorAdded eventMediaEffectorAdded:
                AddTrackCell(MediaManager.Instance, eventMediaEffectorAdded.mediaEffector.mediaPath, mediaTrackSubcellTemplate);
                UpdateShowExportButton();
                break;
            case UIEvent_MediaEffectorRemoved eventMediaEffectorRemoved:
                RemoveTrackCell(eventMediaEffectorRemoved.mediaEffector.mediaPath);
                UpdateShowExportButton();
                break;
            case UIEvent_CustomModelMediaAdded eventCustomModelAdded:
                AddTrackCell(CustomModelManager.Instance, eventCustomModelAdded.customModelMedia.mediaPath, customModelSubcellTemplate);
                break;
            case UIEvent_CustomModelMediaRemoved eventCustomModelRemoved:
                RemoveTrackCell(eventCustomModelRemoved.customModelMedia.mediaPath);
                break;           
            // Only Save As makes every cell redraw its title, path and status; plain saves leave
            // the cells untouched.
            case UIEvent_FileSaved savedEvent:
                if (savedEvent.wasSaveAs) {
                    foreach (KeyValuePair<MediaPath, MediaSubcell> keyValuePair in mediaToSubcells) {
                        keyValuePair.Value.UpdateView();
                    }
                }
                break;
            case UIEvent_MediaPathChanged pathChangeEvent:
                // The indexer throws if originalPath has no cell, and Add throws if newPath
                // already has one. The old key is removed before the new key is added, and the
                // cell is then told its new path so it renders it.
                MediaSubcell changedSubcell = mediaToSubcells[pathChangeEvent.originalPath];
                mediaToSubcells.Remove(pathChangeEvent.originalPath);
                mediaToSubcells.Add(pathChangeEvent.newPath, changedSubcell);
                changedSubcell.UpdatePath(pathChangeEvent.newPath);
                break;
            case UIEvent_UndoStackChanged eventUndoStackChanged:

                // Deleted and created states are mirror images: applying a delete or reverting a
                // create removes the cell, and reverting a delete or applying a create adds it
                // back. Both checks run, so a state that contains both types is handled for each.
                // The duplicate guard in AddTrackCell makes repeated adds harmless.
                if (StudioUndo.CommandStateIsOrContainsType<MediaEffectorDeletedCommandState>(eventUndoStackChanged.commandState)) {
                    MediaEffectorDeletedCommandState commandState = StudioUndo.GetCommandState<MediaEffectorDeletedCommandState>(eventUndoStackChanged.commandState);
                    if (eventUndoStackChanged.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply) {
                        RemoveTrackCell(commandState.mediaEffector.mediaPath);
                    }
                    if (eventUndoStackChanged.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert) {
                        AddTrackCell(MediaManager.Instance, commandState.mediaEffector.mediaPath, mediaTrackSubcellTemplate);
                    }
                }

                if (StudioUndo.CommandStateIsOrContainsType<MediaEffectorCreatedCommandState>(eventUndoStackChanged.commandState)) {
                    MediaEffectorCreatedCommandState commandState = StudioUndo.GetCommandState<MediaEffectorCreatedCommandState>(eventUndoStackChanged.commandState);
                    if (eventUndoStackChanged.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply) {
                        AddTrackCell(MediaManager.Instance, commandState.mediaEffector.mediaPath, mediaTrackSubcellTemplate);
                    }
                    if (eventUndoStackChanged.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert) {
                        RemoveTrackCell(commandState.mediaEffector.mediaPath);
                    }
                }
                break;
            case UIEvent_MediaPlayOnHardwareChanged eventMediaPlayOnHardwareChanged:
                UpdateShowExportButton();
                break;
        }
    }

    /// <summary>
    /// Returns at once if the path already has a cell. The template is activated before cloning so
    /// the clone starts active, and it is cloned under the template's own parent. The file filter
    /// depends on the provider: MediaManager entries get the audio list when the path is audio and
    /// the video list for any other type, and every other provider gets the model list.
    /// </summary>
    private void AddTrackCell(IMediaProvider mediaProvider, MediaPath path, GameObject template) {
        if (mediaToSubcells.ContainsKey(path)) {
            return;
        }

        template.SetActive(true);
        GameObject trackCell = GameObject.Instantiate(template, template.transform.parent, true);
        MediaSubcell mediaSubcell = trackCell.GetComponent<MediaSubcell>();
        mediaSubcell.Configure(path, mediaProvider);

        if (mediaProvider is MediaManager) {
            if (path.GetMediaType() == MediaPath.MediaType.Audio) {
                mediaSubcell.SetValidExtensions("Audio File", MediaManager.Instance.GetPlatformAudioExtensions(false).ToArray());
            } else {
                mediaSubcell.SetValidExtensions("Video File", MediaManager.Instance.GetPlatformVideoExtensions(false).ToArray());
            }
        } else {
            mediaSubcell.SetValidExtensions("3D Model", CustomModelManager.Instance.GetPlatformModelExtensions(false).ToArray());
        }
        
        mediaToSubcells.Add(path, mediaSubcell);
        template.SetActive(false);

        noMediaWarning.SetActive(MediaManager.Instance.GetAllMedia().Count == 0);
        noModelsWarning.SetActive(CustomModelManager.Instance.GetAllMedia().Count == 0);
    }

    /// <summary>
    /// A path with no cell skips the removal but still refreshes both warnings.
    /// </summary>
    private void RemoveTrackCell(MediaPath path) {
        if (mediaToSubcells.ContainsKey(path)) {
            GameObject.Destroy(mediaToSubcells[path].gameObject);
            mediaToSubcells.Remove(path);
        }

        noMediaWarning.SetActive(MediaManager.Instance.GetAllMedia().Count == 0);
        noModelsWarning.SetActive(CustomModelManager.Instance.GetAllMedia().Count == 0);
    }

    /// <summary>
    /// The button shows when at least one effector plays on hardware and its controller's metadata
    /// reports the is2Audio keyframe type. The loop stops at the first match. For example, with one
    /// effector that has playOnHardware false and a second that plays on hardware with is2Audio,
    /// the button is shown.
    /// </summary>
    private void UpdateShowExportButton() {
        if (exportButtonParent != null) {
            bool shouldExport = false;
            foreach (BotMediaEffector effector in MediaManager.Instance.GetAllMediaEffectors()) {
                if (effector.playOnHardware) {
                    if (SerialCommsManager.Instance.GetMetaDataForController(effector.serialController).communicationTypeMetaData.sharedSerialAPIMetadata.audioKeyframeType == SharedCalveVanAPIMetaData.AudioKeyframeType.is2Audio) {
                        shouldExport = true;
                        break;
                    }
                }
            }

            exportButtonParent.SetActive(shouldExport);
        }
    }

    public void HandleAddInternalAudioVideoMedia() {
    }

    /// <summary>
    /// The menu only raises the event; whatever handles UIEvent_ShowExportAudioModal does the
    /// export work.
    /// </summary>
    public void ExportAudioToHardware() {
        EventsManager.Instance.SendEvent(new UIEvent_ShowExportAudioModal());
    }
}
