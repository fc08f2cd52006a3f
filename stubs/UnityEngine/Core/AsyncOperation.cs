// Stand-in for the Unity engine: an operation that finishes later; coroutines can yield it.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        /// <summary>Marks the operation finished.</summary>
        internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            isDone = true;
            progress = 1f;
        }
    }
}
