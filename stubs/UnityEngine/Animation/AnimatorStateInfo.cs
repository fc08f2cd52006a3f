// Stand-in for the Unity engine: where an animator layer's current state is.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public int fullPathHash { get; internal set; }
    }
}
