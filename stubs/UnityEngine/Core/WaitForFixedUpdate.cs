// Stand-in for the Unity engine: resumes a coroutine at the next (fixed) step, here the next frame.
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
