// Stand-in for the Unity engine: suspends a coroutine for the given unscaled time.
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f)
                {
                    waitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool keep = Time.realtimeSinceStartup < waitUntil;
                if (!keep)
                {
                    waitUntil = -1f;
                }
                return keep;
            }
        }

        public override void Reset()
        {
            waitUntil = -1f;
        }
    }
}
