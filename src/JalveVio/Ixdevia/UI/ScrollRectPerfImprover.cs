/*
 * Keeps the ScrollRect disabled unless its content overflows the viewport on an axis the
 * ScrollRect scrolls, checking every frame. While disabled, it also deactivates both scrollbars.
 * The ScrollRect is switched off in Awake and switched on by the first Update that finds overflow.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectPerfImprover : MonoBehaviour
    {
        ScrollRect scrollRect;

        void Awake()
        {
            scrollRect = GetComponent<ScrollRect>();
            scrollRect.enabled = false;
        }

        // Update is called once per frame
        void Update()
        {
            // Example: a vertical list whose content is 300 high in a 400-high viewport stays
            // disabled, and it is enabled once the content grows to 450.
            if ((scrollRect.vertical && (scrollRect.content.rect.height > scrollRect.viewport.rect.height))
                 || (scrollRect.horizontal && (scrollRect.content.rect.width > scrollRect.viewport.rect.width)))
            {
                if (!scrollRect.enabled)
                {
                    scrollRect.enabled = true;
                }
            }
            else if (scrollRect.enabled)
            {
                scrollRect.enabled = false;
            }

            if (!scrollRect.enabled)
            {
                if (scrollRect.horizontalScrollbar != null)
                {
                    scrollRect.horizontalScrollbar.gameObject.SetActive(false);
                }
                if (scrollRect.verticalScrollbar != null)
                {
                    scrollRect.verticalScrollbar.gameObject.SetActive(false);
                }
            }
        }
    }
}
