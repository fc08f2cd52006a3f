using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// Told when a playing clip reaches one of its named events.
    /// </summary>
    public interface IAnimationEventResponder_Event
    {
        void OnAnimationEvent(AnimationClip clip, string animationEvent);
    }
}
