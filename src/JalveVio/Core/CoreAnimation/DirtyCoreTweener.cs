using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// Plays a set of tween parts together, forward (to their end values) or back (to their start
    /// values). With no parts listed it takes the parts on its own GameObject.
    /// </summary>
    public class DirtyCoreTweener : MonoBehaviour
    {
        [SerializeField] private List<DirtyCoreTween> tweens = new List<DirtyCoreTween>();

        public bool IsForward { get; private set; }
        private int playId;

        /// <summary>
        /// onComplete runs once every part has arrived; a later Play before then replaces it.
        /// </summary>
        public void Play(bool forward, Action onComplete = null, bool animated = true)
        {
            if (tweens.Count == 0)
            {
                tweens.AddRange(GetComponents<DirtyCoreTween>());
            }

            IsForward = forward;
            int id = ++playId;
            int remaining = tweens.Count;
            if (remaining == 0)
            {
                onComplete?.Invoke();
                return;
            }

            foreach (DirtyCoreTween tween in tweens.ToArray())
            {
                tween.PlayTo(forward ? 1f : 0f, animated, () =>
                {
                    remaining--;
                    if (remaining == 0 && id == playId)
                    {
                        onComplete?.Invoke();
                    }
                });
            }
        }
    }
}
