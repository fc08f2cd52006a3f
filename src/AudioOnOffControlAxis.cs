/*
 * Reads the first provider's audio level with the shared audio settings and turns it into an
 * on/off target. The target is on when the level reaches the threshold, and inverted is passed
 * along. Unlike the movement axis, the level is not clamped before the comparison.
 */
using System.Collections.Generic;

/// <summary>
/// On while the audio level is at or past the threshold (off instead when inverted).
/// </summary>
public class AudioOnOffControlAxis : AbstractOnOffControlAxis, IAudioControlAxis
{
    AudioInputAnalyzer.AudioInputAnalysisConfig analysisConfig = new AudioInputAnalyzer.AudioInputAnalysisConfig();

    AudioOnOffControlAxis_SerializedConfiguration Config { get { return configuration as AudioOnOffControlAxis_SerializedConfiguration; } }

    public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
    {
        float level = inputProviders[0].ReadCurrent(Config.sharedAudioConfiguration.ApplyTo(analysisConfig));
        // The third argument is always false here; in the analog button on/off it carries whether
        // the control is set to Toggle.
        return MakeTarget(driver, level >= Config.threshold, false, Config.inverted);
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
        this.configuration = configuration as AudioOnOffControlAxis_SerializedConfiguration ?? new AudioOnOffControlAxis_SerializedConfiguration();
    }
}
