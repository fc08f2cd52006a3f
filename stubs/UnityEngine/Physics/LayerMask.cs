// Stand-in for the Unity engine: a bit mask of layers, the type of a field the program never reads.
namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
    }
}
