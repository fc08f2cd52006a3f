// Stand-in for DOTween: a tween that moves one value from where it is to an end value through a getter and setter.
using System;

namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
    }

    public class TweenerCore<T> : Tweener
    {
        public DOGetter<T> getter;
        public DOSetter<T> setter;
        public T startValue;
        public T endValue;
        public T changeValue;

        private readonly Func<T, T, float, T> lerp;
        private readonly Func<T, T, T> add;
        private readonly Func<T, T, T> subtract;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> subtract)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.add = add;
            this.subtract = subtract;
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            startValue = getter();
            if (isRelative)
            {
                changeValue = endValue;
                endValue = add(startValue, changeValue);
            }
            else
            {
                changeValue = subtract(endValue, startValue);
            }
        }

        internal override void ApplyAt(float loopPosition, int loopIndex)
        {
            float t = duration > 0f ? EaseValue(loopPosition / duration) : 1f;
            T from = startValue, to = endValue;
            if (loopType == LoopType.Incremental && loopIndex > 0)
            {
                for (int i = 0; i < loopIndex; i++)
                {
                    from = add(from, changeValue);
                    to = add(to, changeValue);
                }
            }
            setter(lerp(from, to, t));
        }
    }
}
