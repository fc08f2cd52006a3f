using System.Collections.Generic;

/// <summary>
/// Audio analysis settings every audio axis carries: which frequency bands count, channels, how
/// bands are combined, gain, noise filter and smoothing.
/// </summary>
public class AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration
{
    public float smoothingMaster = 0.2f;
    public float filter = 0f;
    public float gain = 10f;
    public AudioInputAnalyzer.AudioInputAnalysisConfig.Channels channels = AudioInputAnalyzer.AudioInputAnalysisConfig.Channels.Stereo;
    public AudioInputAnalyzer.AudioInputAnalysisConfig.SamplingStrategy samplingStrategy = AudioInputAnalyzer.AudioInputAnalysisConfig.SamplingStrategy.Average;
    public List<int> frequencyBands = new List<int>() { 1, 2, 3 };

    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration Clone()
    {
        var clone = (AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration)MemberwiseClone();
        clone.frequencyBands = new List<int>(frequencyBands);
        return clone;
    }

    /// <summary>
    /// Copies these settings onto the analyzer's config, which is kept between reads.
    /// </summary>
    public AudioInputAnalyzer.AudioInputAnalysisConfig ApplyTo(AudioInputAnalyzer.AudioInputAnalysisConfig analysisConfig)
    {
        analysisConfig.smoothingMaster = smoothingMaster;
        analysisConfig.filter = filter;
        analysisConfig.gain = gain;
        analysisConfig.channels = channels;
        analysisConfig.samplingStrategy = samplingStrategy;
        analysisConfig.targetBands = frequencyBands;
        return analysisConfig;
    }
}
