// Stand-in for the Unity engine: the legacy animation component; Play starts its clip, which runs its length in game time.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        private float startTime = -1f;

        /// <summary>True while the default clip is within its length since Play.</summary>
        public bool isPlaying
        {
            get { return isActiveAndEnabled && clip != null && startTime >= 0f && Time.time - startTime < clip.length; }
        }

        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            startTime = Time.time;
            return true;
        }

        public void Stop()
        {
            startTime = -1f;
        }
    }
}
