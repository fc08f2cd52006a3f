using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// Tweens a Graphic's colour from startColor to endColor. endColor may be changed between plays.
    /// </summary>
    public class DirtyCoreTweenColor : DirtyCoreTween
    {
        public Graphic target;
        public Color startColor = Color.clear;
        public Color endColor = Color.white;

        protected override void Apply(float progress)
        {
            if (target == null)
            {
                target = GetComponent<Graphic>();
            }
            if (target != null)
            {
                target.color = Color.LerpUnclamped(startColor, endColor, progress);
            }
        }
    }
}
