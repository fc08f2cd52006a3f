// Stand-in for the Unity engine: a named event on a clip; at its time the function of that name on the playing object's scripts is called with the string parameter.
namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
    }
}
