// Stand-in for the Unity engine: the coordinate space of Transform.Translate/Rotate.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
