// Stand-in for the Unity engine: the audio output's settings.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 48000;
    }
}
