/// <summary>
/// Exposes the shared audio part of an audio control axis's serialized configuration.
/// </summary>
public interface IAudioControlAxis
{
    AudioControlAxis_SerializedConfiguration_SharedAudioConfiguration GetSharedAudioSerializedConfig();
}
