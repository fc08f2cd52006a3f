/*
 * Registry of IMouseInDetector objects that can veto drags and scrolls. Detectors register as drag
 * blockers, scroll blockers or both. OKToStartDrag and OKToScroll return false as soon as any
 * detector in the matching list reports the mouse inside it. With no blockers registered, both
 * return true.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

namespace JalveVio.Ixdevia.UI
{
    public class UIInteractionPermissionBroker : MonoBehaviour
    {
        List<IMouseInDetector> dragBlockers = new List<IMouseInDetector>();
        List<IMouseInDetector> scrollBlockers = new List<IMouseInDetector>();

        private static UIInteractionPermissionBroker _instance;
        public static UIInteractionPermissionBroker Instance
        {
            get
            {
                if(_instance == null)
                {
                    // The scene is searched on each access until a broker exists; until then null
                    // is returned, which several callers check for.
                    _instance = FindObjectOfType<UIInteractionPermissionBroker>();
                }
                return _instance;
            }
        }


        /// <summary>
        /// Removes the detector from both lists and does nothing for a detector in neither.
        /// </summary>
        public void Deregister(IMouseInDetector detector)
        {
            if (dragBlockers.Contains(detector))
            {
                dragBlockers.Remove(detector);
            }
            if (scrollBlockers.Contains(detector))
            {
                scrollBlockers.Remove(detector);
            }
        }

        public void RegisterDragBlocker(IMouseInDetector detector)
        {
            // Duplicate registrations are ignored, so each detector is polled at most once per
            // check.
            if (dragBlockers.Contains(detector))
            {
                return;
            }
            dragBlockers.Add(detector);
        }

        public void RegisterScrollBlocker(IMouseInDetector detector)
        {
            // Duplicate registrations are ignored here too, so the drag and scroll lists stay
            // independent and duplicate-free.
            if (scrollBlockers.Contains(detector))
            {
                return;
            }
            scrollBlockers.Add(detector);
        }

        public bool OKToStartDrag()
        {
            // Polls in registration order and stops at the first hit; a MouseInUIDetector may
            // clear its own stale flag during this poll.
            foreach (var obj in dragBlockers)
            {
                if (obj.MouseIn())
                {
                    return false;
                }
            }

            return true;
        }

        public bool OKToScroll()
        {
            foreach (var obj in scrollBlockers)
            {
                if (obj.MouseIn())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
