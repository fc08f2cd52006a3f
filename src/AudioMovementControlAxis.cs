/*
 * Reads the first provider's audio level using the configuration's shared audio settings and
 * clamps it to 0..1. It then maps the level linearly onto minRange..maxRange as a movement target.
 * Exactly one binding is expected.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Movement from an audio level, mapped onto minRange..maxRange.
/// </summary>
public class AudioMovementControlAxis : AbstractMovementControlAxis, IAudioControlAxis
{
    AudioInputAnalyzer.AudioInputAnalysisConfig analysisConfig = new AudioInputAnalyzer.AudioInputAnalysisConfig();

    AudioMovementControlAxis_SerializedConfiguration Config { get { return configuration as AudioMovementControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        // The shared settings are applied to a reused analysis config before each read.
        float level = Mathf.Clamp01(inputProviders[0].ReadCurrent(Config.sharedAudioConfiguration.ApplyTo(analysisConfig)));
        // For example, with min 10 and max 90, a level of 0.25 gives 30. A level of 1.4 clamps to
        // 1 and gives 90.
        return MakeTarget(driver, Mathf.Lerp(Config.minRange, Config.maxRange, level));
    }

    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration GetSharedAudioSerializedConfig()
    {
        return Config.sharedAudioConfiguration;
    }

    public override int GetNumerOfExpectedBindings()
    {
        return 1;
    }

    public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
    {
        return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Audio };
    }

    public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
    {
        this.configuration = configuration as AudioMovementControlAxis_SerializedConfiguration ?? new AudioMovementControlAxis_SerializedConfiguration();
    }
}
