// Stand-in for DOTween: the easing equations, mapping linear progress 0..1 to eased progress.
using System;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        /// <summary>
        /// The overshoot is fixed here, while DOTween lets SetEase pass a different one; DOTween's
        /// default overshoot is this same value.
        /// </summary>
        private const float BackOvershoot = 1.70158f;
        private const double HalfPi = Math.PI / 2;

        public static float Evaluate(Ease ease, float t)
        {
            double x = t;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return (float)(1 - Math.Cos(x * HalfPi));
                case Ease.OutSine: return (float)Math.Sin(x * HalfPi);
                case Ease.InOutSine: return (float)(-0.5 * (Math.Cos(Math.PI * x) - 1));
                case Ease.InQuad: return t * t;
                // Unset always eases as OutQuad here, while DOTween falls back to its global
                // default ease, which is OutQuad unless it has been changed.
                case Ease.Unset:
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return (float)(Math.Pow(x - 1, 3) + 1);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (float)(Math.Pow(2 * x - 2, 3) / 2 + 1);
                case Ease.InQuart: return (float)Math.Pow(x, 4);
                case Ease.OutQuart: return (float)(1 - Math.Pow(x - 1, 4));
                case Ease.InOutQuart: return t < 0.5f ? (float)(8 * Math.Pow(x, 4)) : (float)(1 - Math.Pow(-2 * x + 2, 4) / 2);
                case Ease.InQuint: return (float)Math.Pow(x, 5);
                case Ease.OutQuint: return (float)(1 + Math.Pow(x - 1, 5));
                case Ease.InOutQuint: return t < 0.5f ? (float)(16 * Math.Pow(x, 5)) : (float)(1 - Math.Pow(-2 * x + 2, 5) / 2);
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (x - 1));
                case Ease.OutExpo: return t >= 1f ? 1f : (float)(1 - Math.Pow(2, -10 * x));
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? (float)(Math.Pow(2, 20 * x - 10) / 2) : (float)((2 - Math.Pow(2, -20 * x + 10)) / 2);
                case Ease.InCirc: return (float)(1 - Math.Sqrt(1 - x * x));
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (x - 1) * (x - 1));
                case Ease.InOutCirc:
                    return t < 0.5f ? (float)((1 - Math.Sqrt(1 - 4 * x * x)) / 2) : (float)((Math.Sqrt(1 - Math.Pow(-2 * x + 2, 2)) + 1) / 2);
                case Ease.InElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return (float)(-Math.Pow(2, 10 * x - 10) * Math.Sin((x * 10 - 10.75) * (2 * Math.PI / 3)));
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return (float)(Math.Pow(2, -10 * x) * Math.Sin((x * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                case Ease.InOutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    double c5 = 2 * Math.PI / 4.5;
                    return t < 0.5f
                        ? (float)(-(Math.Pow(2, 20 * x - 10) * Math.Sin((20 * x - 11.125) * c5)) / 2)
                        : (float)(Math.Pow(2, -20 * x + 10) * Math.Sin((20 * x - 11.125) * c5) / 2 + 1);
                case Ease.InBack: return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
                case Ease.OutBack:
                    {
                        float u = t - 1f;
                        return u * u * ((BackOvershoot + 1f) * u + BackOvershoot) + 1f;
                    }
                case Ease.InOutBack:
                    {
                        double c2 = BackOvershoot * 1.525;
                        return t < 0.5f
                            ? (float)(Math.Pow(2 * x, 2) * ((c2 + 1) * 2 * x - c2) / 2)
                            : (float)((Math.Pow(2 * x - 2, 2) * ((c2 + 1) * (x * 2 - 2) + c2) + 2) / 2);
                    }
                case Ease.InBounce: return 1f - Bounce(1f - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
                case Ease.Flash:
                case Ease.InFlash:
                case Ease.OutFlash:
                case Ease.InOutFlash:
                    // A flash jumps between the two values instead of gliding.
                    return t >= 0.5f ? 1f : 0f;
                default: return t;
            }
        }

        private static float Bounce(float t)
        {
            const float n1 = 7.5625f;
            const float d1 = 2.75f;
            if (t < 1f / d1) return n1 * t * t;
            if (t < 2f / d1) { t -= 1.5f / d1; return n1 * t * t + 0.75f; }
            if (t < 2.5f / d1) { t -= 2.25f / d1; return n1 * t * t + 0.9375f; }
            t -= 2.625f / d1;
            return n1 * t * t + 0.984375f;
        }
    }
}
