/*
 * Exports the audio of media effectors that play on hardware through one chosen serial controller.
 * It can write WAV files into an audio folder for an SD card, or queue binary transfer commands on
 * the controller for upload. Configure lists only controllers whose metadata reports is2Audio
 * audio keyframes. SetDetails then picks which of four detail panels to show and whether the
 * export button is enabled. Export asks for a folder in SD mode, or calls FinalizeExport directly
 * in upload mode. FinalizeExport gathers the matching effectors and either writes the files, after
 * an overwrite prompt if any already exist, or sends one transfer per clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using CalveVan;
using JalveVio.Bottango.UI;
using System.Collections.Concurrent;
using System.IO;
using JalveVio.Bottango;


public class ExportAudioModal : BaseMenu, IAssetBundleCheckOut
{
    [SerializeField] TMP_Dropdown driverDropdown;

    [SerializeField] JalveVioToggleGroup toggleGroup;

    [SerializeField] GameObject detailsParentSD;
    [SerializeField] GameObject detailsParentUpload;
    [SerializeField] GameObject detailsParentCantExport;
    [SerializeField] GameObject detailsParentNoAudio;

    [SerializeField] JalveVioButton exportButton;

    /// <summary>
    /// Folder chosen in the picker; FinalizeExport may replace it with its parent, and
    /// WriteOutAndCloseSDFiles writes beneath it.
    /// </summary>
    string openedFilePath = string.Empty;

    /// <summary>
    /// True means SD export (toggle index 1); false means upload to the controller (toggle index
    /// 0).
    /// </summary>
    bool exportSDSelected = true;

    /// <summary>
    /// Holds the same controllers, in the same order, as the dropdown options, so a dropdown index
    /// selects a controller directly.
    /// </summary>
    List<SerialController> serialControllers = new List<SerialController>();

    public void Hide()
    {
        EventsManager.Instance.SendEvent(new UIEvent_HideExportAudioModal());
    }

    public void Export()
    {
        if (exportSDSelected)
        {
            // An empty returned path is treated as a cancelled pick, and nothing is exported.
            Action<string> saveFileChosen = (string returnedPath) =>
            {
                openedFilePath = returnedPath;
                if (openedFilePath == string.Empty)
                {
                    return;
                }
                FinalizeExport();
            };

            string initialPath = StudioSaveLoad.FilePath;
            if (initialPath == string.Empty)
            {
                initialPath = "";
            }
            else
            {
                initialPath = Path.GetDirectoryName(initialPath);
            }

            // The hide event below is sent right after the picker opens, without waiting for the
            // folder to be chosen.
            FileBrowserSingleton.Instance.OpenFolder("Choose a folder to export animations", initialPath, saveFileChosen);
        }
        else
        {
            FinalizeExport();
        }

        EventsManager.Instance.SendEvent(new UIEvent_HideExportAudioModal());
    }

    public override void Configure()
    {
        base.Configure();

        driverDropdown.ClearOptions();
        serialControllers.Clear();

        List<string> options = new List<string>();
        foreach(SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            // Only controllers whose audio keyframe type is is2Audio are offered; the others are
            // absent from both the dropdown and serialControllers.
            if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata.audioKeyframeType == SharedCalveVanAPIMetaData.AudioKeyframeType.is2Audio)
            {
                options.Add(controller.Name);
                serialControllers.Add(controller);
            }
        }

        driverDropdown.AddOptions(options);

        // Setting the value without notifying avoids calling HandleDriverSelected, so SetDetails
        // runs once at the end instead.
        driverDropdown.SetValueWithoutNotify(0);

        toggleGroup.Configure(false,1);
        // Maps the stored mode to the toggle index: 1 for SD, 0 for upload, matching
        // HandleToggleChanged.
        toggleGroup.SetSelectedToggle(exportSDSelected ? 1 : 0, false, false);

        SetDetails();
    }

    /// <summary>
    /// The checks run in priority order: "no audio" wins over "can't export", and only a driver
    /// that passes both shows the SD or upload panel and enables export.
    /// </summary>
    private void SetDetails()
    {
        if (!SelectedDriverHasAudio())
        {
            detailsParentCantExport.SetActive(false);
            detailsParentNoAudio.SetActive(true);

            detailsParentSD.SetActive(false);
            detailsParentUpload.SetActive(false);

            exportButton.desiredInteractableState = false;
            return;
        }

        if (!SelectedDriverCanExportAudio())
        {
            detailsParentCantExport.SetActive(true);
            detailsParentNoAudio.SetActive(false);

            detailsParentSD.SetActive(false);
            detailsParentUpload.SetActive(false);

            exportButton.desiredInteractableState = false;
            return;
        }

        detailsParentCantExport.SetActive(false);
        detailsParentNoAudio.SetActive(false);

        detailsParentSD.SetActive(exportSDSelected);
        detailsParentUpload.SetActive(!exportSDSelected);

        exportButton.desiredInteractableState = true;
    }

    private bool SelectedDriverHasAudio()
    {
        // Reports no audio when no controller qualified, since the dropdown is then empty and index 0 is out
        // of range.
        if (driverDropdown.value < 0 || driverDropdown.value >= serialControllers.Count)
        {
            return false;
        }
        SerialController controller = serialControllers[driverDropdown.value];
        // The driver has audio if at least one effector both plays on hardware and targets this
        // controller.
        foreach (BotMediaEffector effector in MediaManager.Instance.mediaEffectors)
        {
            if (!effector.playOnHardware || effector.serialController != controller)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Indexes without a bounds check; SetDetails calls it only after SelectedDriverHasAudio has
    /// confirmed the index is in range. Returns false as soon as any matching effector's media is
    /// invalid.
    /// </summary>
    private bool SelectedDriverCanExportAudio()
    {
        SerialController controller = serialControllers[driverDropdown.value];
        foreach (BotMediaEffector effector in MediaManager.Instance.mediaEffectors)
        {
            if (!effector.playOnHardware || effector.serialController != controller)
            {
                continue;
            }

            if(!effector.MediaProvider.MediaIsValid(effector.mediaPath).isValid)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Index 0 selects upload; any other value selects SD.
    /// </summary>
    public void HandleToggleChanged(int toggleVal)
    {
        if (toggleVal == 0)
        {
            Debug.Log("SetUpload");
            SetUpload();
        }
        else
        {
            Debug.Log("SetSD");
            SetSD();
        }
    }

    public void HandleDriverSelected(int index)
    {
        SetDetails();
    }

    /// <summary>
    /// Returns early when upload mode is already set. Otherwise it flips only the SD and upload
    /// panels; the export button state is left as it was.
    /// </summary>
    public void SetUpload()
    {
        if (!exportSDSelected)
        {
            return;
        }

        exportSDSelected = false;

        detailsParentSD.SetActive(exportSDSelected);
        detailsParentUpload.SetActive(!exportSDSelected);
    }

    public void SetSD()
    {
        if (exportSDSelected)
        {
            return;
        }

        exportSDSelected = true;

        detailsParentSD.SetActive(exportSDSelected);
        detailsParentUpload.SetActive(!exportSDSelected);
    }


    private void FinalizeExport()
    {
        List<BotMediaEffector> exportEffectors = new List<BotMediaEffector>();

        SerialController controller = serialControllers[driverDropdown.value];

        foreach (BotMediaEffector effector in MediaManager.Instance.mediaEffectors)
        {
            if (!effector.playOnHardware || effector.serialController != controller)
            {
                continue;
            }

            exportEffectors.Add(effector);
        }

        if (exportSDSelected)
        {
            // If the chosen folder is itself named "audio" (case-insensitive), its parent is used,
            // so choosing "show/audio" writes to "show/audio/<id>.wav" rather than to
            // "show/audio/audio".
            if (!String.IsNullOrEmpty(openedFilePath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(openedFilePath);
                if(string.Equals(dirInfo.Name, "audio", StringComparison.OrdinalIgnoreCase) && dirInfo.Parent != null)
                {
                    openedFilePath = dirInfo.Parent.FullName;
                }
            }

            // Finding a single existing .wav or hash file for any effector is enough to ask before
            // overwriting.
            bool filesAlreadyExist = false;
            foreach (BotMediaEffector effector in exportEffectors)
            {
                if(File.Exists(Path.Combine(openedFilePath, "audio", effector.GetSerialIdentifier() + ".wav")))
                {
                    filesAlreadyExist = true;
                    break;
                }

                if(File.Exists(Path.Combine(openedFilePath, "audio", effector.GetSerialIdentifier() + "hash.txt")))
                {
                    filesAlreadyExist = true;
                    break;
                }
            }

            if (filesAlreadyExist)
            {
                // The write runs only from this modal's confirm callback.
                GenericModalData modalData = new GenericModalData(
                    "Overwrite exported files?",
                    "Would you like to overwrite the existing exported audio files?",
                    () => { WriteOutAndCloseSDFiles(exportEffectors); });
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
            }
            else
            {
                WriteOutAndCloseSDFiles(exportEffectors);
            }
        }
        else
        {
            foreach (BotMediaEffector effector in exportEffectors)
            {
                if (effector.GetAudioSource() != null && effector.GetAudioSource().clip != null)
                {
                    // Clip data is interleaved, so the buffer holds samples × channels floats; for
                    // example, 48000 stereo samples need 96000 floats.
                    float[] samples = new float[effector.GetAudioSource().clip.samples * effector.GetAudioSource().clip.channels];
                    bool success = effector.GetAudioSource().clip.GetData(samples, 0);
                    if (!success)
                    {
                        Debug.LogWarning("Cannot get audio data...");
                    }
                    else
                    {
                        byte[] wavData = WavExportUtility.ConvertAudioDataToWavBytes(effector.GetAudioSource().clip.channels, effector.GetAudioSource().clip.frequency, samples);

                        IProgress<double> progressReporter = new ProgressReporter();
                        CommandIntent_TransferAudioBinary intent = new CommandIntent_TransferAudioBinary(wavData, effector.GetSerialIdentifier(), progressReporter);

                        // Each clip becomes its own priority command, tagged with the effector's
                        // serial identifier and given a fresh progress reporter.
                        controller.AddPriorityCommand(intent);
                    }
                }

            }
        }

    }

    /// <summary>
    /// Each reported value is queued and logged; the concurrent queue lets Report be called from
    /// whatever thread does the transfer.
    /// </summary>
    private class ProgressReporter : IProgress<double>
    {
        public ConcurrentQueue<double> progressChanges = new ConcurrentQueue<double>();

        public void Report(double value)
        {
            progressChanges.Enqueue(value);
            Utils.Log("Transfer Progress: " + value.ToString(), LogLevel.Info);
        }
    }


    /// <summary>
    /// Effectors with no audio source or clip are skipped, and a failed GetData only logs a warning
    /// before moving on. Each successful effector gets "&lt;id&gt;.wav" and "&lt;id&gt;hash.txt",
    /// holding its lastOnFileHash, in the audio folder; existing files are overwritten.
    /// </summary>
    private void WriteOutAndCloseSDFiles(List<BotMediaEffector> exportEffectors)
    {
        foreach(BotMediaEffector effector in exportEffectors)
        {
            AudioClip clip = effector.GetAudioSource() != null ? effector.GetAudioSource().clip : null;
            if (clip != null)
            {
                float[] samples = new float[clip.samples * clip.channels];
                bool success = clip.GetData(samples, 0);
                if (!success)
                {
                    Debug.LogWarning("Cannot get audio data...");
                }
                else
                {
                    string audioDir = Path.Combine(openedFilePath, "audio");
                    if (!Directory.Exists(audioDir))
                    {
                        Directory.CreateDirectory(audioDir);
                    }

                    byte[] wavData = WavExportUtility.ConvertAudioDataToWavBytes(clip.channels, clip.frequency, samples);

                    string audioPath = Path.Combine(openedFilePath, "audio");
                    if (!Directory.Exists(audioPath))
                    {
                        Directory.CreateDirectory(audioPath);
                    }
                    string serialID = effector.GetSerialIdentifier();
                    File.WriteAllBytes(Path.Combine(audioPath, serialID + ".wav"), wavData);

                    string hashOnFile = effector.lastOnFileHash;
                    File.WriteAllText(Path.Combine(audioPath, serialID + "hash.txt"), hashOnFile);
                }
            }
        }
    }

}
