using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Edge offsets of a stretched RectTransform, as set in its inspector (Left, Right, Top,
    /// Bottom): the distances of its edges inside the anchors.
    /// </summary>
    public static class TransformExtensions
    {
        /// <summary>
        /// Moves the bottom edge to the given distance above the bottom anchor; the top stays.
        /// </summary>
        public static void SetRTBottom(RectTransform rectTransform, float bottom)
        {
            rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, bottom);
        }
    }
}
