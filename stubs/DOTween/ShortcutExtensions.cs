// Stand-in for DOTween: shortcut tweens on Transform, Material and Camera values, and killing a component's tweens.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills every tween whose target is this component.</summary>
        public static void DOKill(this Component target, bool complete = false)
        {
            // Returns nothing here, while DOTween's DOKill returns how many tweens it killed.
            TweenManager.Kill(target, complete);
        }

        /// <summary>
        /// Snapping is ignored here and in the local-move shortcuts below, while DOTween rounds the
        /// values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.position, x => target.position = x, endValue, duration).SetTarget(target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration).SetTarget(target);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration).SetTarget(target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration).SetTarget(target);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition.z, z => { Vector3 p = target.localPosition; p.z = z; target.localPosition = p; }, endValue, duration).SetTarget(target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).SetTarget(target);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return DOTween.ToRotation(() => target.localRotation, x => target.localRotation = x, endValue, duration).SetTarget(target);
        }

        /// <summary>Fast: shortest way to the end rotation; FastBeyond360: Euler angles move all the way (720 turns twice);
        /// LocalAxisAdd / WorldAxisAdd: the angles are added to the rotation about the local / world axes.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            switch (mode)
            {
                case RotateMode.FastBeyond360:
                    return DOTween.To(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), endValue, duration).SetTarget(target);
                case RotateMode.LocalAxisAdd:
                case RotateMode.WorldAxisAdd:
                    Quaternion startRotation = Quaternion.identity;
                    return DOTween.To(() =>
                    {
                        startRotation = target.localRotation;
                        return Vector3.zero;
                    }, x => target.localRotation = mode == RotateMode.LocalAxisAdd ? startRotation * Quaternion.Euler(x) : Quaternion.Euler(x) * startRotation, endValue, duration).SetTarget(target);
                default:
                    return DOLocalRotateQuaternion(target, Quaternion.Euler(endValue), duration);
            }
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            return DOTween.To(() => target.GetColor(property), x => target.SetColor(property, x), endValue, duration).SetTarget(target);
        }

        public static Tweener DOColor(this Camera target, Color endValue, float duration)
        {
            return DOTween.To(() => target.backgroundColor, x => target.backgroundColor = x, endValue, duration).SetTarget(target);
        }
    }
}
