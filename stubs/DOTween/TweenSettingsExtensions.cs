// Stand-in for DOTween: the chained settings (ease, loops, delay, update, callbacks) and the sequence builders.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.easeType = ease;
            t.easeCurve = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.easeCurve = animCurve;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t.started) return t;
            // Only 0 is corrected here, whereas DOTween also turns any loop count below -1 into
            // -1, which means infinite loops.
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>On a sequence with asPrependedIntervalIfSequence the delay becomes an interval at its start (so it repeats with the loops).</summary>
        public static T SetDelay<T>(this T t, float delay, bool asPrependedIntervalIfSequence) where T : Tween
        {
            if (asPrependedIntervalIfSequence && t is Sequence s) s.Prepend(delay);
            else t.delay = delay;
            return t;
        }

        /// <summary>The end value becomes start + end; no effect on sequences or once started.</summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (!(t is Sequence) && !t.started) t.isRelative = isRelative;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            t.updateType = updateType;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t) => s.AppendTween(t);
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.AddTween(atPosition, t);
        public static Sequence PrependInterval(this Sequence s, float interval) => s.Prepend(interval);
        public static Sequence AppendInterval(this Sequence s, float interval) => s.AppendTime(interval);
    }
}
