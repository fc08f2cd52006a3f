using System;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using UnityEngine;

/// <summary>
/// Controls an individual animation's playback trigger settings in Bottango Studio's export menu.
/// Each instance of this component represents a single animation cell in the scrollable list,
/// and allows the user to configure how and when that animation should play.
/// </summary>
public class ExportAnimationStage_Settings_AnimationCell : MonoBehaviour
{
    /// <summary>
    /// Displays the animation index.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI indexText;

    /// <summary>
    /// Displays the animation's name.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI nameText;

    /// <summary>
    /// Dropdown to select the animation's trigger type (e.g., None, HighPin, LowPin, Analog).
    /// </summary>
    [SerializeField]
    private TMP_Dropdown triggerTypeDropdown;
    
    /// <summary>
    /// Dropdown to select the animation's trigger type for Named Board targets (e.g., None, Named Button, HighPin, LowPin, Analog).
    /// </summary>
    [SerializeField]
    private TMP_Dropdown triggerTypeDropdownNamedBoard;
    
    [SerializeField]
    private TMP_Dropdown namedButtonDropdown;

    /// <summary>
    /// Root panel for pin-based trigger settings (HighPin / LowPin).
    /// </summary>
    [SerializeField]
    private GameObject pinParent;

    /// <summary>
    /// Root panel for analog-based trigger settings.
    /// </summary>
    [SerializeField]
    private GameObject analogParent;

    /// <summary>
    /// Root panel for loop control. Visible for all except None triggers.
    /// </summary>
    [SerializeField]
    private GameObject loopParent;

    /// <summary>
    /// Numeric input for the trigger pin (used by HighPin and LowPin types).
    /// </summary>
    [SerializeField]
    private StudioIntInputField pinInput;

    /// <summary>
    /// Numeric input for the pin under analog trigger mode.
    /// </summary>
    [SerializeField]
    private StudioIntInputField pinInputAnalog;

    /// <summary>
    /// Numeric input for the low threshold in analog trigger mode.
    /// </summary>
    [SerializeField]
    private StudioIntInputField lowAnalogInput;

    /// <summary>
    /// Numeric input for the high threshold in analog trigger mode.
    /// </summary>
    [SerializeField]
    private StudioIntInputField highAnalogInput;

    /// <summary>
    /// Toggle to enable looped playback when the trigger activates.
    /// </summary>
    [SerializeField]
    private JalveVioToggle loopToggle;

    /// <summary>
    /// Root UI object shown when this animation's trigger conflicts with another.
    /// </summary>
    [SerializeField]
    private GameObject conflictWarning;

    /// <summary>
    /// The animation clip this UI is configured for.
    /// </summary>
    private BotAnimationClip clip;

    /// <summary>
    /// Reference to the parent settings menu. Used for updating shared state and triggering conflict re-checks.
    /// </summary>
    private ExportAnimationStage_Settings parent;

    /// <summary>
    /// The actual trigger and loop settings associated with this animation. This is the source of truth.
    /// </summary>
    public StudioExportConfig.PlaybackClipSetting associatedSetting;

    /// <summary>
    /// Decides both which trigger dropdown is shown and which index-to-type mapping is used, so it
    /// must be set before UpdateView runs.
    /// </summary>
    private bool supportNamedButtons = false;

    private string boardName = string.Empty;

    /// <summary>
    /// Initializes the UI with the selected animation clip and its exportable settings.
    /// </summary>
    /// <param name="clip">The animation clip this cell represents.</param>
    /// <param name="parent">Reference to the parent settings menu.</param>
    /// <param name="config">The shared export configuration to tie settings to the clip.</param>
    public void Configure(BotAnimationClip clip, ExportAnimationStage_Settings parent, StudioExportConfig config)
    {
        this.clip = clip;
        this.parent = parent;

        // Find and bind this clip's trigger configuration
        for (int i = 0; i < config.playbackClipSettings.Count; i++)
        {
            if (config.playbackClipSettings[i].clip == clip)
            {
                associatedSetting = config.playbackClipSettings[i];
                // Shows the clip's position in playbackClipSettings, not its position among the
                // selected clips.
                indexText.text = i.ToString();
                break;
            }
        }

        // Throws if no setting matched the clip in the loop above, because associatedSetting is
        // still null.
        nameText.text = associatedSetting.clip.name;

        // Starts true and is cleared if any non-relay controller lacks a NOVA or SOLAR named
        // board. This means that with no controllers, or only relay controllers, named buttons
        // stay enabled.
        supportNamedButtons = true;
        foreach (CalveVan.SerialController controller in config.GetAllControllersForSelectedEffectors())
        {
            SerialControllerMetaData serialControllerMetaData = SerialCommsManager.Instance.GetMetaDataForController(controller);
            if (serialControllerMetaData.communicationType == SerialCommunicationType.Relay)
            {
                // Relay controllers are ignored when deciding support.
                continue;
            }
            
            if (serialControllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata == null || serialControllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard == string.Empty)
            {
                supportNamedButtons = false;
                break;
            }

            // This local variable hides the boardName field, so the field is never assigned here.
            string boardName = serialControllerMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard;
            if (boardName != "NOVA" && boardName != "SOLAR")
            {
                supportNamedButtons = false;
                break;
            }
        }

        // A NamedBoardButton trigger that the current controllers cannot use is reset to None.
        // This changes the shared config, not just the view.
        if (!supportNamedButtons && associatedSetting.triggerType == StudioExportConfig.PlaybackClipSetting.TriggerType.NamedBoardButton)
        {
            associatedSetting.triggerType = StudioExportConfig.PlaybackClipSetting.TriggerType.None;
            associatedSetting.ClearTriggerDataForNone();
        }

        UpdateView();
    }

    /// <summary>
    /// Updates the UI visibility and control values based on the clip's current trigger type.
    /// Only shows relevant controls depending on the mode.
    /// </summary>
    private void UpdateView()
    {
        if (!supportNamedButtons)
        {
            triggerTypeDropdown.gameObject.SetActive(true);
            triggerTypeDropdownNamedBoard.gameObject.SetActive(false);
            // TriggerTypeToDropdownIndex throws for NamedBoardButton when named buttons are
            // unsupported; the reset in Configure prevents that case on first load.
            triggerTypeDropdown.SetValueWithoutNotify(TriggerTypeToDropdownIndex(associatedSetting.triggerType));
        }
        else
        {
            triggerTypeDropdown.gameObject.SetActive(false);
            triggerTypeDropdownNamedBoard.gameObject.SetActive(true);
            triggerTypeDropdownNamedBoard.SetValueWithoutNotify(TriggerTypeToDropdownIndex(associatedSetting.triggerType));
        }
        
        switch (associatedSetting.triggerType)
        {
            case StudioExportConfig.PlaybackClipSetting.TriggerType.None:
                pinParent.SetActive(false);
                analogParent.SetActive(false);
                loopParent.SetActive(false);
                namedButtonDropdown.gameObject.SetActive(false);
                break;

            case StudioExportConfig.PlaybackClipSetting.TriggerType.PinHigh:
            case StudioExportConfig.PlaybackClipSetting.TriggerType.PinLow:
                pinParent.SetActive(true);
                analogParent.SetActive(false);
                loopParent.SetActive(true);
                namedButtonDropdown.gameObject.SetActive(false);
                
                // The input's setter writes only to this holder; the setting changes on focus end,
                // so the conflict check runs once per edit and not on every keystroke.
                int pinInputHolderVal = 0;
                pinInput.Clear();
                pinInput.Configure(() => { return associatedSetting.pin; }, (int x) => { pinInputHolderVal = x; }, () => { return null; }, (ICommandState s, int x) => { }); 
                // A new handler is added on every UpdateView call, so repeated type changes stack
                // several handlers on the same input. Each earlier handler still holds its own
                // captured holder variable.
                pinInput.OnFocusEnd += () => 
                {
                    if (pinInput.inputField.wasCanceled)
                    {
                        return;
                    }

                    // An edit that leaves the value unchanged skips the conflict re-check.
                    if (pinInputHolderVal != associatedSetting.pin)
                    {
                        associatedSetting.pin = pinInputHolderVal;
                        parent.UpdateConflictWarning();
                    }
                
                };
                
                // The analog pin input is cleared because it is not used in digital mode.
                pinInputAnalog.Clear();

                loopToggle.SetState(associatedSetting.loop, false);
                break;

            case StudioExportConfig.PlaybackClipSetting.TriggerType.Analog:
                pinParent.SetActive(false);
                analogParent.SetActive(true);
                loopParent.SetActive(true);
                namedButtonDropdown.gameObject.SetActive(false);
                
                // The digital pin input is cleared because digital and analog modes share
                // associatedSetting.pin through separate fields.
                pinInput.Clear();
               
                // The analog fields use the same deferred-commit pattern as the digital pin.
                // Nothing here requires analogLow to be less than or equal to analogHigh.
                int pinInputAnalogHolderVal = 0;
                pinInputAnalog.Clear();
                pinInputAnalog.Configure(() => { return associatedSetting.pin; }, (int x) => { pinInputAnalogHolderVal = x; }, () => { return null; }, (ICommandState s, int x) => { }); 
                pinInputAnalog.OnFocusEnd += () => 
                {
                    if (pinInputAnalog.inputField.wasCanceled)
                    {
                        return;
                    }

                    if (pinInputAnalogHolderVal != associatedSetting.pin)
                    {
                        associatedSetting.pin = pinInputAnalogHolderVal;
                        parent.UpdateConflictWarning();
                    }
                
                };
                
                int lowAnalogInputHolderVal = 0;
                lowAnalogInput.Clear();
                lowAnalogInput.Configure(() => { return associatedSetting.analogLow; }, (int x) => { lowAnalogInputHolderVal = x; }, () => { return null; }, (ICommandState s, int x) => { }); 
                lowAnalogInput.OnFocusEnd += () => 
                {
                    if (lowAnalogInput.inputField.wasCanceled)
                    {
                        return;
                    }

                    if (lowAnalogInputHolderVal != associatedSetting.analogLow)
                    {
                        associatedSetting.analogLow = lowAnalogInputHolderVal;
                        parent.UpdateConflictWarning();
                    }
                
                };
                
                int highAnalogInputHolderVal = 0;
                highAnalogInput.Clear();
                highAnalogInput.Configure(() => { return associatedSetting.analogHigh; }, (int x) => { highAnalogInputHolderVal = x; }, () => { return null; }, (ICommandState s, int x) => { }); 
                highAnalogInput.OnFocusEnd += () => 
                {
                    if (highAnalogInput.inputField.wasCanceled)
                    {
                        return;
                    }

                    if (highAnalogInputHolderVal != associatedSetting.analogHigh)
                    {
                        associatedSetting.analogHigh = highAnalogInputHolderVal;
                        parent.UpdateConflictWarning();
                    }
                
                };

                loopToggle.SetState(associatedSetting.loop, false);
                break;
            
            case StudioExportConfig.PlaybackClipSetting.TriggerType.NamedBoardButton:
                pinParent.SetActive(false);
                analogParent.SetActive(false);
                loopParent.SetActive(true);
                namedButtonDropdown.gameObject.SetActive(true);
                // The loop toggle is synced to the setting, as in the other trigger types.
                namedButtonDropdown.SetValueWithoutNotify(associatedSetting.namedBoardButtonIndex);
                loopToggle.SetState(associatedSetting.loop, false);
                break;
        }
    }

    /// <summary>
    /// Called when the trigger type dropdown changes. Updates the underlying setting
    /// and refreshes the conflict warning if appropriate.
    /// </summary>
    /// <param name="value">The new dropdown index (see <see cref="DropdownIndexToTriggerType"/> for the mapping).</param>
    public void HandleTriggerTypeChanged(int value)
    {
        associatedSetting.triggerType = DropdownIndexToTriggerType(value);

        // Clear irrelevant data if set to None
        if (associatedSetting.triggerType == StudioExportConfig.PlaybackClipSetting.TriggerType.None)
        {
            // Only None clears the stored data; switching between other types keeps the old pin
            // and range values.
            associatedSetting.ClearTriggerDataForNone();
        }

        // Conflicts are re-checked before the view rebuilds, so the warning reflects the new type
        // right away.
        parent.UpdateConflictWarning(); // Re-evaluate conflicts
        UpdateView(); // Show/hide the correct fields for the new type
    }
    
    /// <summary>
    /// Called when the named button dropdown changes. value = index.
    /// </summary>
    /// <param name="value"></param>
    public void HandleNamedButtonChanged(int value)
    {
        associatedSetting.namedBoardButtonIndex = value;
        parent.UpdateConflictWarning();
    }

    /// <summary>
    /// Called when the loop toggle is changed. Updates the flag on the clip setting.
    /// </summary>
    /// <param name="on">True if looping should be enabled for this clip.</param>
    public void HandleLoop(bool on)
    {
        associatedSetting.loop = on;
    }

    /// <summary>
    /// Maps dropdown index to a TriggerType.
    /// </summary>
    private StudioExportConfig.PlaybackClipSetting.TriggerType DropdownIndexToTriggerType(int index)
    {
        // The two index layouts differ: with named buttons the list is None, Named, High, Low,
        // Analog; without them it is None, High, Low, Analog. This mapping must stay in step with
        // TriggerTypeToDropdownIndex and with the dropdown options.
        if (!supportNamedButtons)
        {
            switch (index)
            {
                case 0: return StudioExportConfig.PlaybackClipSetting.TriggerType.None;
                case 1: return StudioExportConfig.PlaybackClipSetting.TriggerType.PinHigh;
                case 2: return StudioExportConfig.PlaybackClipSetting.TriggerType.PinLow;
                case 3: return StudioExportConfig.PlaybackClipSetting.TriggerType.Analog;
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
        
        switch (index)
        {
            case 0: return StudioExportConfig.PlaybackClipSetting.TriggerType.None;
            case 1: return StudioExportConfig.PlaybackClipSetting.TriggerType.NamedBoardButton;
            case 2: return StudioExportConfig.PlaybackClipSetting.TriggerType.PinHigh;
            case 3: return StudioExportConfig.PlaybackClipSetting.TriggerType.PinLow;
            case 4: return StudioExportConfig.PlaybackClipSetting.TriggerType.Analog;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    /// <summary>
    /// Maps a TriggerType to its corresponding dropdown index.
    /// </summary>
    private int TriggerTypeToDropdownIndex(StudioExportConfig.PlaybackClipSetting.TriggerType type)
    {
        if (!supportNamedButtons)
        {
            switch (type)
            {
                case StudioExportConfig.PlaybackClipSetting.TriggerType.None: return 0;
                case StudioExportConfig.PlaybackClipSetting.TriggerType.PinHigh: return 1;
                case StudioExportConfig.PlaybackClipSetting.TriggerType.PinLow: return 2;
                case StudioExportConfig.PlaybackClipSetting.TriggerType.Analog: return 3;
                default: throw new InvalidOperationException($"{type} isn’t available when NamedBoardButton is hidden");
            }
        }
        
        switch (type)
        {
            case StudioExportConfig.PlaybackClipSetting.TriggerType.None: return 0;
            case StudioExportConfig.PlaybackClipSetting.TriggerType.NamedBoardButton: return 1;
            case StudioExportConfig.PlaybackClipSetting.TriggerType.PinHigh: return 2;
            case StudioExportConfig.PlaybackClipSetting.TriggerType.PinLow: return 3;
            case StudioExportConfig.PlaybackClipSetting.TriggerType.Analog: return 4;
            default: throw new ArgumentOutOfRangeException(nameof(type));
        }
    }

    /// <summary>
    /// Shows or hides the conflict warning on this clip.
    /// </summary>
    /// <param name="conflicted">True if this animation's settings conflict with another.</param>
    public void SetConflicted(bool conflicted)
    {
        conflictWarning.SetActive(conflicted);
    }
}
