/// <summary>
/// Settings of an audio trigger: fires as the level crosses threshold.
/// </summary>
public class AudioTriggerControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
{
    public enum ControlType
    {
        FireOnVolumeIncrease,
        FireOnVolumeDecrease,
        FireOnBoth
    }

    /// <summary>
    /// By default the trigger fires only on a rise, with a threshold of 0.5.
    /// </summary>
    public ControlType controlType = ControlType.FireOnVolumeIncrease;
    public float threshold = 0.5f;
    public AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration sharedAudioConfiguration = new AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration();

    public ILiveControlAxisSerializedConfiguration Clone()
    {
        // MemberwiseClone is shallow. The shared audio settings are a reference, so they are
        // cloned separately to keep the copy from sharing them.
        var clone = (AudioTriggerControlAxis_SerializedConfiguration)MemberwiseClone();
        clone.sharedAudioConfiguration = sharedAudioConfiguration.Clone();
        return clone;
    }

    public int GetNumberOfDisconnectedBindings()
    {
        // Always reports one binding still to connect.
        return 1;
    }

    public string GetBindingDescription(int binding)
    {
        // Every binding gets an empty description.
        return "";
    }
}
