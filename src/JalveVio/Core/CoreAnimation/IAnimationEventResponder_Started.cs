using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// Told when a clip starts playing.
    /// </summary>
    public interface IAnimationEventResponder_Started
    {
        void OnAnimationStarted(AnimationClip clip);
    }
}
