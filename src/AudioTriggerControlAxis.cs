/*
 * Reads one audio level per call from the first input provider, passing it the shared audio
 * settings applied to a reused analysis config. It compares that level with the threshold and
 * builds a trigger target, with the two edge flags chosen from the control type.
 */
using System.Collections.Generic;

/// <summary>
/// Fires as the audio level rises past the threshold, falls below it, or both.
/// </summary>
public class AudioTriggerControlAxis : AbstractTriggerControlAxis, IAudioControlAxis
{
    /// <summary>
    /// One instance is kept for the axis. On every read it goes through the shared configuration's
    /// ApplyTo before being handed to the provider.
    /// </summary>
    AudioInputAnalyzer.AudioInputAnalysisConfig analysisConfig = new AudioInputAnalyzer.AudioInputAnalysisConfig();

    AudioTriggerControlAxis_SerializedConfiguration Config { get { return configuration as AudioTriggerControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        // Only the first input provider is read. A level exactly equal to the threshold counts as
        // at or above it.
        float level = inputProviders[0].ReadCurrent(Config.sharedAudioConfiguration.ApplyTo(analysisConfig));
        var type = Config.controlType;
        // The second flag is false only for FireOnVolumeDecrease and the third only for
        // FireOnVolumeIncrease, so FireOnBoth sets both.
        return MakeTarget(driver, level >= Config.threshold,
            type != AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnVolumeDecrease,
            type != AudioTriggerControlAxis_SerializedConfiguration.ControlType.FireOnVolumeIncrease);
    }

    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration GetSharedAudioSerializedConfig()
    {
        return Config.sharedAudioConfiguration;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Audio };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        // Null, or a configuration of any other type, is replaced with a fresh default one.
        this.configuration = configuration as AudioTriggerControlAxis_SerializedConfiguration ?? new AudioTriggerControlAxis_SerializedConfiguration();
    }
}
