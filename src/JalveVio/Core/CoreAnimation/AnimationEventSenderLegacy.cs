using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// The legacy Animation's twin of AnimationEventSenderMecanim: sits beside the Animation, whose
    /// clip events call SendAnimationEvent with the event's name, and tells the animation event
    /// responders on this GameObject and its parents, with the clip playing.
    /// </summary>
    public class AnimationEventSenderLegacy : MonoBehaviour
    {
        public void SendAnimationEvent(string eventName)
        {
            AnimationClip clip = GetComponent<Animation>().clip;
            foreach (IAnimationEventResponder_Event responder in GetComponentsInParent<IAnimationEventResponder_Event>(true))
            {
                responder.OnAnimationEvent(clip, eventName);
            }
        }
    }
}
