/// <summary>
/// Settings of an audio movement: the level mapped onto minRange..maxRange.
/// </summary>
public class AudioMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    /// <summary>
    /// With minRange above maxRange the mapping runs backwards, since Lerp goes from its first
    /// argument to its second.
    /// </summary>
    public float minRange = 0;
    public float maxRange = 1;
    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration sharedAudioConfiguration = new AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration();

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        var clone = (AudioMovementControlAxis_SerializedConfiguration)MemberwiseClone();
        // The shared audio settings are cloned too, so the copy does not share that object with
        // the original.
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
