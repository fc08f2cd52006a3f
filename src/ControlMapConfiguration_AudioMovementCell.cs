/*
 * Sets up the shared audio settings panel and two numeric fields for the minimum and maximum range
 * of an audio movement axis. The media effector comes from the audio provider at binding 0. The
 * fields read and write the axis's serialized configuration through closures created in Configure.
 */
using UnityEngine;

public class ControlMapConfiguration_AudioMovementCell : MonoBehaviour
{
    ILiveControlMap controlMap = null;
    BotMediaEffector mediaEffector;
    [SerializeField] StudioFloatInputField minInput = null, maxInput = null;
    [SerializeField] ControlMapConfiguration_SharedAudioSettings audioSettings = null;

    public void Configure(ILiveControlMap controlMap)
    {
        this.controlMap = controlMap;
        mediaEffector = (controlMap.GetInputProviderAtBindingIndex(0) as ControlMapInputProvider_Audio).mediaEffector;

        audioSettings.Configure(controlMap, mediaEffector);

        // No field keeps this local, but the closures below capture it, so later edits still reach
        // this configuration object.
        AudioMovementControlAxis_SerializedConfiguration configuration = controlMap.liveControlAxis.GetSerializedConfiguration() as AudioMovementControlAxis_SerializedConfiguration;

        minInput.Configure(()=>configuration.minRange,
                           val=>configuration.minRange = val,
                           () => null,
                           (commandState, val) => { });

        maxInput.Configure(() => configuration.maxRange,
                           val => configuration.maxRange = val,
                           () => null,
                           (commandState, val) => { });
    }
}
