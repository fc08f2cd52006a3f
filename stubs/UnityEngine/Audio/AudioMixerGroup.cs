// Stand-in for the Unity engine: a group of an audio mixer that sources can route to (no mixing here).
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
