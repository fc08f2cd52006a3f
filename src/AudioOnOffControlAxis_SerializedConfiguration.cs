/// <summary>
/// Settings of an audio on/off: on while the level is past threshold.
/// </summary>
public class AudioOnOffControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public bool inverted = false;
    /// <summary>
    /// Compared with &gt;= against the unclamped level, so a level of exactly 0.5 counts as
    /// reached.
    /// </summary>
    public float threshold = 0.5f;
    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration sharedAudioConfiguration = new AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration();

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        var clone = (AudioOnOffControlAxis_SerializedConfiguration)MemberwiseClone();
        // Cloning the shared audio settings keeps them separate between copy and original; the
        // other fields are value types.
        clone.sharedAudioConfiguration = sharedAudioConfiguration.Clone();
        return clone;
    }

    public int GetNumberOfDisconnectedBindings()
    {
        return 1;
    }

    public string GetBindingDescription(int binding)
    {
        return "";
    }
}
