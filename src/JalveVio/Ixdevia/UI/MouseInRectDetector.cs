/*
 * Reports whether the mouse lies inside this object's RectTransform by converting the mouse
 * position into the rect's local space and testing it against the rect. In Start it registers with
 * UIInteractionPermissionBroker as a drag blocker, a scroll blocker or both, according to its
 * flags, and it deregisters on destroy.
 */
using UnityEngine;

namespace JalveVio.Ixdevia.UI
{
    public class MouseInRectDetector : MonoBehaviour, IMouseInDetector
    {
        public bool blockDrag = false;
        public bool blockScroll = false;

        private RectTransform rt;

        // Start is called before the first frame update
        void Start()
        {
            if (blockDrag)
            {
                UIInteractionPermissionBroker.Instance.RegisterDragBlocker(this);
            }

            if (blockScroll)
            {
                UIInteractionPermissionBroker.Instance.RegisterScrollBlocker(this);
            }

            // Stays null when the transform is not a RectTransform; MouseIn then always answers
            // false.
            rt = transform as RectTransform;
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
            if (rt == null)
            {
                return false;
            }

            Vector2 positionInRT = rt.InverseTransformPoint(Input.mousePosition);

            if (rt.rect.Contains(positionInRT))
            {
                return true;
            }
            return false;

        }
    }
}
