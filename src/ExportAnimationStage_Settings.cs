using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using UnityEngine;

/// <summary>
/// The `ExportAnimationStage_Settings` MonoBehaviour provides the UI for configuring 
/// animation playback settings and clip behavior when exporting animations in Bottango Studio. 
/// This enables greater control over how animations are exported and played back on compatible microcontrollers.
/// 
/// It allows users to:
/// - Set the starting animation that plays on boot.
/// - Select an optional idle animation for fallback behavior.
/// - Enable playback and looping on start.
/// - Configure advanced trigger settings for each clip, including:
///   - Trigger types: `PinHigh`, `PinLow`, `Analog`, `NamedBoardButton` (on supported boards), or `None` (disables the trigger).
///   - Pin index for trigger detection (separate fields for digital vs analog).
///   - Analog threshold range (`analogLow` to `analogHigh`) for analog triggers.
///   - Looping behavior for each trigger.
/// 
/// Real-time conflict detection is performed:
/// - Overlapping pin/analog threshold configurations across different clips are flagged in the UI.
/// - Duplicate pin+type triggers (e.g. two clips set to `PinHigh` on pin 2) will prevent continuation.
///
/// This tool ensures greater flexibility in standalone playback setups and helps enforce
/// valid configurations during export.
/// </summary>
public class ExportAnimationStage_Settings : MonoBehaviour
{
    /// <summary>
    /// Starting animation clip to boot with. Always required. 
    /// </summary>
    [SerializeField]
    private TMP_Dropdown startingAnimationDropdown;
    /// <summary>
    /// Optional idle clip to play when no othe clips are running.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown idleAnimationDropdown;
    /// <summary>
    /// Toggles whether any animations should play on start.
    /// </summary>
    [SerializeField]
    private JalveVioToggle playOnStartToggle;
    /// <summary>
    /// Toggles whether the starting animation should play in a loop.
    /// </summary>
    [SerializeField]
    private JalveVioToggle loopOnStartToggle;
    /// <summary>
    /// Root CanvasGroup for the loop toggle. Used to gray out UI and interaction.
    /// </summary>
    [SerializeField]
    private CanvasGroup loopOnStartCanvasGroup;
    /// <summary>
    /// <see cref="JalveVioButton"/> for the loop toggle; used for disabling interaction.
    /// </summary>
    [SerializeField]
    private JalveVioButton loopOnStartButton;
    /// <summary>
    /// Template for animation UI cells, instantiated dynamically based on available clips.
    /// </summary>
    [SerializeField]
    private ExportAnimationStage_Settings_AnimationCell animCellTemplate;
    /// <summary>
    /// UI root for the trigger conflict warning label. Enabled when conflicts exist.
    /// </summary>
    [SerializeField]
    private GameObject conflictWarning;
    /// <summary>
    /// <see cref="JalveVioButton"/> for continuing to the export stage. Disabled when conflicts occur.
    /// </summary>
    [SerializeField]
    private JalveVioButton nextButton;
    /// <summary>
    /// Runtime list of spawned UI animation cells, allowing reuse and teardown between exports.
    /// </summary>
    private List<ExportAnimationStage_Settings_AnimationCell> spawnedCells = new List<ExportAnimationStage_Settings_AnimationCell>();
        
    // The Export Animation Menu's data is the source of truth on which animation is configured. 
    // It's how we know at time of export which animations to export on this device (based on controller selection)
    // This should effectively only happen once.
    private AnimationExportMenu exportMenu;


    
    /// <summary>
    /// Main entry point for configuring the animation settings UI.
    /// Call this when opening the settings screen.
    /// </summary>
    public void Configure(AnimationExportMenu exportMenu)
    {
        // Configure only appends cells to spawnedCells; it relies on OnDisable having destroyed
        // the previous batch, so calling it twice while enabled would show each clip twice.
        this.exportMenu = exportMenu;

        // Clear legacy items
        startingAnimationDropdown.ClearOptions();
        idleAnimationDropdown.ClearOptions();
        
        // Collect selected clip names for dropdown options
        List<string> names = new List<string>();
        // These clips feed both dropdowns, so dropdown index i names names1[i]; the idle dropdown
        // shifts that by one for the leading "None".
        List<BotAnimationClip> names1 = exportMenu.exportConfig.GetSelectedClips();
        
        // Enable template temporarily to instantiate clones
        animCellTemplate.gameObject.SetActive(true);

        // Each cell is cloned under the template's parent, so the cells appear as siblings in the
        // template's list.
        foreach (BotAnimationClip name in names1)
        {
            names.Add(name.name);

            // Clone and configure per-animation settings UI
            ExportAnimationStage_Settings_AnimationCell cell =
                GameObject.Instantiate(animCellTemplate.gameObject, animCellTemplate.transform.parent)
                .GetComponent<ExportAnimationStage_Settings_AnimationCell>();

            // The cell looks up its own PlaybackClipSetting by clip, so clips with no matching
            // setting leave that cell unbound.
            cell.Configure(name, this, exportMenu.exportConfig);
            spawnedCells.Add(cell);
        }
        
        // Disable template again — it's only used for cloning
        animCellTemplate.gameObject.SetActive(false);

        // --- Starting Clip Dropdown ---
        
        startingAnimationDropdown.AddOptions(names);
        // IndexOf returns -1 when the starting clip is not among the selected clips; that value
        // goes straight to the dropdown.
        startingAnimationDropdown.SetValueWithoutNotify(names1.IndexOf(exportMenu.exportConfig.startingClip));

        // Passing false sets the visuals without firing the change handlers, so opening the screen
        // does not write back into the config.
        playOnStartToggle.SetState(exportMenu.exportConfig.playOnStart, false);
        loopOnStartToggle.SetState(exportMenu.exportConfig.loopOnStart, false);

        // --- Idle Clip Dropdown ---
        
        // First option here is always "None"
        List<string> names2 = new List<string>() { "None" };
        names2.AddRange(names);

        idleAnimationDropdown.AddOptions(names2);

        int val = 0;
        if (exportMenu.exportConfig.idleClip != null)
        {
            // Adjust for "None" being first option
            val = (names1.IndexOf(exportMenu.exportConfig.idleClip) + 1);
        }
        idleAnimationDropdown.SetValueWithoutNotify(val);
        
        
        // Runs after the toggles are set so the loop control's gray-out matches the loaded
        // playOnStart value.
        UpdateLoopState();
        UpdateConflictWarning();
    }

    /// <summary>
    /// Called when the user selects a new starting animation clip from the dropdown.
    /// Updates the export configuration to reflect the new selection.
    /// </summary>
    /// <param name="value">Index of the selected clip in the dropdown.</param>
    public void HandleStartingClipChanged(int value)
    {
        // The dropdown value is used as an index into playbackClipSettings, not names1, so this
        // assumes both lists hold the same clips in the same order.
        exportMenu.exportConfig.startingClip = exportMenu.exportConfig.playbackClipSettings[value].clip;
    }

    /// <summary>
    /// Called when the user selects a new idle animation clip from the dropdown.
    /// Index 0 represents "None", which disables idle playback.
    /// </summary>
    /// <param name="value">Index of the selected clip in the dropdown, with 0 = None.</param>
    public void HandleIdleClipChanged(int value)
    {
        if(value == 0)
        {
            exportMenu.exportConfig.idleClip = null;
            return;
        }
        // Subtracts one to skip "None"; it indexes playbackClipSettings under the same ordering
        // assumption as the starting dropdown.
        exportMenu.exportConfig.idleClip = exportMenu.exportConfig.playbackClipSettings[value - 1].clip;
    }

    /// <summary>
    /// Called when the "Loop on Start" toggle changes.
    /// Updates the export configuration to reflect the new setting.
    /// </summary>
    /// <param name="on">True if looping should be enabled on start.</param>
    public void HandleStartingLoopToggle(bool on)
    {
        exportMenu.exportConfig.loopOnStart = on;
    }

    /// <summary>
    /// Called when the "Play on Start" toggle changes.
    /// Also resets "Loop on Start" if this is turned off, since looping depends on playback.
    /// </summary>
    /// <param name="on">True if the animation should play on boot.</param>
    public void HandlePlayOnStartToggle(bool on)
    {
        exportMenu.exportConfig.playOnStart = on;

        if (!on)
        {
            exportMenu.exportConfig.loopOnStart = false;
            // Passing true here fires the toggle's change handler as well, so
            // HandleStartingLoopToggle also writes false.
            loopOnStartToggle.SetState(false, true); // Force-update toggle visuals
        }

        // Refreshes the loop control after every change, so turning playback back on re-enables it
        // without restoring the earlier loop value.
        UpdateLoopState();
    }

    /// <summary>
    /// Destroys all spawned animation cell entries to reset the UI.
    /// Called when this component is disabled.
    /// </summary>
    public void OnDisable()
    {
        startingAnimationDropdown.ClearOptions();
        idleAnimationDropdown.ClearOptions();
        
        foreach (ExportAnimationStage_Settings_AnimationCell cellToDestroy in spawnedCells)
        {
            Destroy(cellToDestroy.gameObject);
        }
        
        // A fresh list replaces the old one, so the destroyed cells are no longer referenced when
        // Configure runs again.
        spawnedCells = new List<ExportAnimationStage_Settings_AnimationCell>();
    }


    /// <summary>
    /// Updates the appearance and interactivity of the "Loop on Start" controls
    /// based on whether "Play on Start" is enabled.
    /// </summary>
    public void UpdateLoopState()
    {
        if (!exportMenu.exportConfig.playOnStart)
        {
            // Gray out the loop toggle and disable interaction
            loopOnStartCanvasGroup.alpha = 0.5f;
            // Uses desiredInteractableState instead of hiding the control, so the toggle stays
            // visible while grayed out.
            loopOnStartButton.desiredInteractableState = false;
        }
        else
        {
            // Fully interactive when "Play on Start" is enabled
            loopOnStartCanvasGroup.alpha = 1f;
            loopOnStartButton.desiredInteractableState = true;
        }
    }
    
    /// <summary>
    /// Evaluates all playback clip trigger settings to identify and visually flag any conflicts.
    /// Conflicts are defined as overlapping trigger types + pins or analog value ranges.
    /// Also disables the "Next" button if any conflicts are found.
    /// </summary>
    public void UpdateConflictWarning()
    {
        exportMenu.exportConfig.GetSelectedClips();

        // Identify problematic settings based on overlap
        List<StudioExportConfig.PlaybackClipSetting> conflicts = FindConflicts(exportMenu.exportConfig.playbackClipSettings);

        // Show global conflict warning if needed
        conflictWarning.SetActive(conflicts.Count > 0);
        // Any single conflict blocks the Next button; it re-enables only once every overlap is
        // resolved.
        nextButton.desiredInteractableState = conflicts.Count == 0;

        // Map each conflicted setting to its UI cell
        List<ExportAnimationStage_Settings_AnimationCell> conflictedAnimations = new List<ExportAnimationStage_Settings_AnimationCell>();

        foreach (StudioExportConfig.PlaybackClipSetting clipSetting in conflicts)
        {
            foreach (ExportAnimationStage_Settings_AnimationCell cell in spawnedCells)
            {
                // The match is by reference to the setting object, and the break stops after the
                // first cell that holds that setting.
                if (cell.associatedSetting == clipSetting && !conflictedAnimations.Contains(cell))
                {
                    conflictedAnimations.Add(cell);
                    break;
                }
            }
        }

        // Update each UI cell with its conflict status
        foreach (ExportAnimationStage_Settings_AnimationCell cell in spawnedCells)
        {
            cell.SetConflicted(conflictedAnimations.Contains(cell));
        }
    }

    /// <summary>
    /// Compares all pairs of playback settings to detect overlapping triggers.
    /// Conflicts include:
    /// - HighPin/LowPin overlapping pins
    /// - Analog overlapping pin & range
    /// - NamedBoard overlapping named button index
    /// Does NOT consider loop mode as part of conflict.
    /// </summary>
    private List<StudioExportConfig.PlaybackClipSetting> FindConflicts(List<StudioExportConfig.PlaybackClipSetting> settings)
    {
        // Determines whether two settings actually overlap in how they're triggered.
        bool Overlaps(StudioExportConfig.PlaybackClipSetting f, StudioExportConfig.PlaybackClipSetting g)
        {
            // Different trigger types never clash, even on the same pin; for example PinHigh and
            // Analog on pin 2 are allowed together.
            if (f.triggerType != g.triggerType)
            {
                return false;
            }

            // Clips with no trigger can share any stale pin or range values without being flagged.
            if (f.triggerType == StudioExportConfig.PlaybackClipSetting.TriggerType.None)
            {
                return false;
            }
                    
            switch (f.triggerType)
            {
                case StudioExportConfig.PlaybackClipSetting.TriggerType.PinHigh:
                case StudioExportConfig.PlaybackClipSetting.TriggerType.PinLow:
                    // For digital triggers only the pin matters; loop mode is ignored.
                    return (f.pin == g.pin);

                case StudioExportConfig.PlaybackClipSetting.TriggerType.Analog:
                    if (f.pin != g.pin)
                    {
                        return false;
                    }
                    
                    // This is an inclusive range intersection. Example: 100–300 and 300–500 share
                    // the value 300, so they overlap; 100–299 and 300–500 do not.
                    return (f.analogLow <= g.analogHigh) && (g.analogLow <= f.analogHigh);

                case StudioExportConfig.PlaybackClipSetting.TriggerType.NamedBoardButton:
                    // Named buttons clash only when both clips use the same button index.
                    return f.namedBoardButtonIndex == g.namedBoardButtonIndex;

                default:
                    return false;
            }
        }

        List<StudioExportConfig.PlaybackClipSetting> conflicts = new List<StudioExportConfig.PlaybackClipSetting>();

        // Every unordered pair is checked once, which is O(n²). Both members of an overlapping
        // pair are added, with no duplicates.
        for (int i = 0; i < settings.Count; i++)
        {
            for (int j = i + 1; j < settings.Count; j++)
            {
                if (Overlaps(settings[i], settings[j]))
                {
                    if (conflicts.Contains(settings[i]) == false)
                    {
                        conflicts.Add(settings[i]);
                    }
                    if (conflicts.Contains(settings[j]) == false)
                    {
                        conflicts.Add(settings[j]);
                    }
                }
            }
        }

        return conflicts;
    }
}
