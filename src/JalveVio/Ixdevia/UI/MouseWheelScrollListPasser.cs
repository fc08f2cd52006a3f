/*
 * Forwards scroll-wheel events received here to the nearest ScrollRect on this object or its
 * parents. The lookup runs on the first scroll only. If it finds nothing, later events are dropped
 * without searching again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JalveVio.Ixdevia.UI
{
    public class MouseWheelScrollListPasser : MonoBehaviour, IScrollHandler
    {
        private ScrollRect scrollRect;
        bool didSearch = false;

        public void OnScroll(PointerEventData eventData)
        {
            if (scrollRect == null && !didSearch)
            {
                didSearch = true;
                scrollRect = GetComponentInParent<ScrollRect>();
            }

            if (scrollRect != null)
            {
                scrollRect.OnScroll(eventData);
            }
        }
    }
}
