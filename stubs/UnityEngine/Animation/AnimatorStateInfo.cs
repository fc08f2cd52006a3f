// Stand-in for the Unity engine: where an animator layer's current state is.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }
}
