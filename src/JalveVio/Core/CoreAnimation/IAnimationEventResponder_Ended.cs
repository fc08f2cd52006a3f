using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// Told when a clip has played to its end.
    /// </summary>
    public interface IAnimationEventResponder_Ended
    {
        void OnAnimationEnded(AnimationClip clip);
    }
}
