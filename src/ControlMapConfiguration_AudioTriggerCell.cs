/*
 * Configures a trigger axis driven by audio, using the shared audio settings, a firing-condition
 * dropdown and a threshold field that all edit the axis's serialized configuration.
 * UpdateThreshold picks the marker style from the condition. Volume increase shades the region
 * above the threshold, volume decrease shades the region below, and any other condition shows a
 * plain line. UpdateThreshold runs after each threshold or condition change and once at the end of
 * Configure.
 */
using TMPro;
using UnityEngine;

public class ControlMapConfiguration_AudioTriggerCell : MonoBehaviour
{
    ILiveControlMap controlMap = null;
    BotMediaEffector mediaEffector;
    [SerializeField] ControlMapConfiguration_SharedAudioSettings audioSettings = null;
    [SerializeField] StudioFloatInputField thresholdInput = null;
    [SerializeField] TMP_Dropdown controlTypeDropdown = null;

    AudioTriggerControlAxis_SerializedConfiguration configuration = null;

    public void Configure(ILiveControlMap controlMap)
    {
        this.controlMap = controlMap;
        // Binding 0 is expected to be a ControlMapInputProvider_Audio.
        mediaEffector = (controlMap.GetInputProviderAtBindingIndex(0) as ControlMapInputProvider_Audio).mediaEffector;

        configuration = controlMap.liveControlAxis.GetSerializedConfiguration() as AudioTriggerControlAxis_SerializedConfiguration;

        audioSettings.Configure(controlMap, mediaEffector);

        // The enum's integer value is used directly as the dropdown index. SetControlType instead
        // maps 0, 1 and 2 explicitly to Increase, Decrease and Both. The two agree only if the
        // enum values follow that order.
        controlTypeDropdown.SetValueWithoutNotify((int)configuration.controlType);

        thresholdInput.Configure(() => configuration.threshold,
                                 val =>
                                 {
                                     // The value is stored before the marker is redrawn, so the
                                     // marker reflects the new threshold.
                                     configuration.threshold = val;
                                     UpdateThreshold();
                                 },
                                 () => null,
                                 (commandState, val) => { });

        UpdateThreshold();
    }

    void UpdateThreshold()
    {
        if (configuration.controlType == AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnVolumeIncrease)
        {
            audioSettings.SetNormalizedThresholdView(configuration.threshold, ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState.ActiveOnTop);
        }
        else if (configuration.controlType == AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnVolumeDecrease)
        {
            audioSettings.SetNormalizedThresholdView(configuration.threshold, ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState.ActiveOnBottom);
        }
        else
        {
            audioSettings.SetNormalizedThresholdView(configuration.threshold, ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState.LineOnly);
        }
    }

    public void SetControlType(int value)
    {
        // An index outside 0 to 2 leaves the condition unchanged, although the marker is still
        // redrawn.
        switch (value)
        {
            case 0:
                configuration.controlType = AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnVolumeIncrease;
                break;
            case 1:
                configuration.controlType = AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnVolumeDecrease;
                break;
            case 2:
                configuration.controlType = AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnBoth;
                break;
        }
        UpdateThreshold();
    }
}
