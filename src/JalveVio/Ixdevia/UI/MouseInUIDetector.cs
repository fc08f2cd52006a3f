/*
 * Tracks whether the pointer is over this UI element through the EventSystem's enter and exit
 * callbacks. It offers that flag to UIInteractionPermissionBroker as a drag blocker, a scroll
 * blocker or both. MouseIn clears the flag when the element's Selectable is no longer interactable
 * or the object is inactive in the hierarchy. This drops a true left over from an enter that had
 * no matching exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    public class MouseInUIDetector : MonoBehaviour, IMouseInDetector, IPointerEnterHandler, IPointerExitHandler
    {
        public bool blockDrag = false;
        public bool blockScroll = false;

        private Selectable selectable;

        bool mouseIn = false;

        // Start is called before the first frame update
        void Start()
        {
            if(UIInteractionPermissionBroker.Instance == null)
            {
                // With no broker nothing registers, and selectable is never looked up, so MouseIn
                // skips the interactable check.
                return;
            }

            if (blockDrag)
            {
                UIInteractionPermissionBroker.Instance.RegisterDragBlocker(this);
            }

            if (blockScroll)
            {
                UIInteractionPermissionBroker.Instance.RegisterScrollBlocker(this);
            }

            selectable = gameObject.GetComponent<Selectable>();
        }

        private void OnDestroy()
        {
            if (UIInteractionPermissionBroker.Instance != null)
            {
                UIInteractionPermissionBroker.Instance.Deregister(this);
            }
        }



        public bool MouseIn()
        {
            // The clear persists: the flag stays false until the next pointer enter, even if the
            // element becomes interactable again.
            if (mouseIn && selectable != null && !selectable.interactable)
            {
                mouseIn = false;
            }

            if (mouseIn && !gameObject.activeInHierarchy)
            {
                mouseIn = false;
            }

            return mouseIn;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            mouseIn = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            mouseIn = false;
        }
    }
}
