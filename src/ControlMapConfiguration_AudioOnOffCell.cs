/*
 * Configures an on/off axis driven by audio, using the shared audio settings, an inverted toggle
 * and a threshold field that all edit the axis's serialized configuration. Every change to the
 * threshold or the inversion also redraws the threshold marker. When inverted, the marker shades
 * the region below the threshold; otherwise it shades the region above. Configure must run before
 * Inverted, which uses the cached configuration and settings panel.
 */
using UnityEngine;
using JalveVio.Core.UI;

public class ControlMapConfiguration_AudioOnOffCell : MonoBehaviour
{
    ILiveControlMap controlMap = null;
    BotMediaEffector mediaEffector;
    [SerializeField] ControlMapConfiguration_SharedAudioSettings audioSettings = null;
    [SerializeField] JalveVioToggle invertedToggle = null;
    [SerializeField] StudioFloatInputField thresholdInput = null;
    
    AudioOnOffControlAxis_SerializedConfiguration configuration = null;

    public void Configure(ILiveControlMap controlMap)
    {
        this.controlMap = controlMap;
        // Binding 0 is expected to be a ControlMapInputProvider_Audio. Its media effector is
        // handed to the shared settings panel.
        mediaEffector = (controlMap.GetInputProviderAtBindingIndex(0) as ControlMapInputProvider_Audio).mediaEffector;

        configuration = controlMap.liveControlAxis.GetSerializedConfiguration() as AudioOnOffControlAxis_SerializedConfiguration;

        audioSettings.Configure(controlMap, mediaEffector);
        // Draws the marker for the loaded values. For example, threshold 0.3 with inverted false
        // shades everything above 0.3.
        audioSettings.SetNormalizedThresholdView(configuration.threshold, configuration.inverted ?
                                                                            ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState.ActiveOnBottom :
                                                                            ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState.ActiveOnTop);

        invertedToggle.SetState(configuration.inverted, updateGroup: false);

        thresholdInput.Configure(() => configuration.threshold,
                                 val =>
                                 {
                                     // The value is stored before the marker is redrawn, so the
                                     // marker reads the new threshold.
                                     configuration.threshold = val;
                                     audioSettings.SetNormalizedThresholdView(configuration.threshold, configuration.inverted ?
                                                                                                       ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState.ActiveOnBottom :
                                                                                                       ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState.ActiveOnTop);
                                 },
                                 () => null,
                                 (commandState, val) => { });
    }

    public void Inverted(bool inverted)
    {
        // Keeps the current threshold and redraws the marker in the new orientation.
        configuration.inverted = inverted;
        audioSettings.SetNormalizedThresholdView(configuration.threshold, configuration.inverted ? 
                                                                         ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState.ActiveOnBottom :
                                                                         ControlMapConfiguration_AudioEqualizerGizmo.ThresholdState.ActiveOnTop);
    }
}
