// Stand-in for the Unity engine: the legacy animation component; Play starts its clip, which runs its length in game time and passes its events to its object's scripts at their times.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        private float startTime = -1f;
        private float eventsPassed;

        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            startTime = Time.time;
            eventsPassed = -1f;
            EngineLoop.OnFrameUpdate -= PassEvents;
            EngineLoop.OnFrameUpdate += PassEvents;
            return true;
        }

        public void Stop()
        {
            startTime = -1f;
            EngineLoop.OnFrameUpdate -= PassEvents;
        }

        // Each frame of the clip (in the engine's animation step, before LateUpdate), every event
        // the clip passed since the last frame calls its function on each script of the object.
        private void PassEvents()
        {
            if (!isActiveAndEnabled)
            {
                Stop();
                return;
            }
            float played = Mathf.Min(Time.time - startTime, clip.length);
            foreach (AnimationEvent animationEvent in clip.events)
            {
                if (animationEvent.time > eventsPassed && animationEvent.time <= played)
                {
                    foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
                    {
                        EngineLoop.SendMessage(script, animationEvent.functionName, animationEvent.stringParameter);
                    }
                }
            }
            eventsPassed = played;
            if (played >= clip.length)
            {
                Stop();
            }
        }
    }
}
