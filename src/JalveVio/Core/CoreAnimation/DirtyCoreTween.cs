using System;
using DG.Tweening;
using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// One part of a DirtyCoreTweener: a value moved between its start (progress 0) and its end
    /// (progress 1). Subclasses say what the value is by drawing a progress in Apply.
    /// </summary>
    public abstract class DirtyCoreTween : MonoBehaviour
    {
        public float duration = 0.25f;
        public float delay = 0f;
        public Ease ease = Ease.OutQuad;

        public float Progress { get; private set; }
        private Tween tween;

        protected abstract void Apply(float progress);

        /// <summary>
        /// Moves to target (0 or 1). A part already partway there takes the matching share of its
        /// duration. onComplete runs once it arrives, not when a later PlayTo replaces this one.
        /// </summary>
        public void PlayTo(float target, bool animated, Action onComplete)
        {
            Stop();
            float time = duration * Mathf.Abs(target - Progress);
            if (!animated || time <= 0f)
            {
                SetProgress(target);
                onComplete?.Invoke();
                return;
            }

            tween = DOTween.To(() => Progress, SetProgress, target, time)
                .SetEase(ease)
                .SetDelay(delay)
                .OnComplete(() =>
                {
                    tween = null;
                    onComplete?.Invoke();
                });
        }

        public void Stop()
        {
            if (tween != null)
            {
                tween.Kill();
                tween = null;
            }
        }

        private void SetProgress(float progress)
        {
            Progress = progress;
            Apply(progress);
        }

        protected virtual void OnDestroy()
        {
            Stop();
        }
    }
}
