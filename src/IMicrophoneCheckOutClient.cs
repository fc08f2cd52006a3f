/// <summary>
/// Holder of a microphone checkout; the media manager keeps the device open while any client holds it.
/// </summary>
public interface IMicrophoneCheckOutClient
{
}
