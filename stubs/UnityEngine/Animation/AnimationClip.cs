// Stand-in for the Unity engine: a recorded animation asset (its length and loop setting; no curves are played).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float frameRate = 60f;
        public bool legacy;
        public float length { get; set; } = 1f;
    }
}
