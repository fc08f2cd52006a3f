using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// Gives its Graphic a colour derived from a given one: scaled by brightness, with the
    /// Graphic's own alpha kept unless keepAlpha is off.
    /// </summary>
    public class ColorModifier : MonoBehaviour
    {
        [SerializeField] private Graphic graphic;
        [SerializeField] private float brightness = 1f;
        [SerializeField] private bool keepAlpha = true;

        public void SetColor(Color color)
        {
            if (graphic == null)
            {
                graphic = GetComponent<Graphic>();
                if (graphic == null)
                {
                    return;
                }
            }

            Color modified = new Color(
                Mathf.Clamp01(color.r * brightness),
                Mathf.Clamp01(color.g * brightness),
                Mathf.Clamp01(color.b * brightness),
                keepAlpha ? graphic.color.a : color.a);
            graphic.color = modified;
        }
    }
}
