/*
 * Makes this ScrollRect follow a target ScrollRect. On each enabled axis it copies the target's
 * normalized scroll position, and it resizes its own content to match the target's content size.
 * It does nothing on its own. It registers with ScrollListMatcherOrchestrator in Start, and the
 * orchestrator calls DoSize and DoScroll every frame and asks ShouldSize and ShouldScroll whether
 * this follower still lags. lastExpressedSize records the target content size last applied, so
 * resizing runs only when that size changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollListMatcher : MonoBehaviour
    {
        [SerializeField]
        public ScrollRect target;
        [SerializeField]
        public bool matchHorizontalScroll = false;
        [SerializeField]
        public bool matchVerticalScroll = false;

        [SerializeField]
        public bool matchHorizontalSize = false;
        [SerializeField]
        public  bool matchVerticalSize = false;


        private Vector2 lastExpressedSize = Vector2.zero;

        private ScrollRect follower;

        // Start is called before the first frame update
        void Start()
        {
            follower = GetComponent<ScrollRect>();
            // Uses the orchestrator instance set in its Awake; unlike OnDestroy, this call does
            // not check for null.
            ScrollListMatcherOrchestrator.instance.Register(this, true);
        }

        private void OnDestroy()
        {
            if (ScrollListMatcherOrchestrator.instance != null)
            {
                ScrollListMatcherOrchestrator.instance.Register(this, false);
            }
        }

        public void DoSize()
        {
            Vector2 targetContentSize = target.content.rect.size;
            if (targetContentSize != lastExpressedSize)
            {
                Vector2 followerContentSize = follower.content.rect.size;
                // The new width is the target content width minus the target viewport's
                // sizeDelta.x. For example, a content width of 800 and a sizeDelta.x of -20 give
                // 820. The height is kept as it was read before resizing.
                if (matchHorizontalSize)
                {
                    (follower.content.transform as RectTransform).SetSize(new Vector2(targetContentSize.x + (target.viewport.sizeDelta.x * -1), followerContentSize.y));
                }
                // Reads the follower's width again, so with both flags set the width written by
                // the horizontal step is kept.
                if (matchVerticalSize)
                {
                    (follower.content.transform as RectTransform).SetSize(new Vector2(follower.content.rect.size.x, targetContentSize.y + (target.viewport.sizeDelta.y * -1)));
                }

                // Recorded even when neither size flag is set, so ShouldSize turns false after the
                // first call.
                lastExpressedSize = targetContentSize;
            }
        }

        public void DoScroll()
        {
            if (matchHorizontalScroll)
            {
                // Each axis write keeps the follower's current value on the other axis, so with
                // both flags set the full position is copied in two steps.
                follower.normalizedPosition = new Vector2(target.normalizedPosition.x, follower.normalizedPosition.y);

            }

            if (matchVerticalScroll)
            {
                follower.normalizedPosition = new Vector2(follower.normalizedPosition.x, target.normalizedPosition.y);
            }
        }

        public bool ShouldSize()
        {
            // An exact Vector2 comparison, so any change in the target size counts.
            return target.content.rect.size != lastExpressedSize;
        }

        public bool ShouldScroll()
        {
            // Positions are compared with Mathf.Approximately, so differences within float
            // tolerance do not count as pending.
            if (matchHorizontalScroll && !Mathf.Approximately(follower.normalizedPosition.x, target.normalizedPosition.x))
            {
                return true;
            }
            if (matchVerticalScroll && !Mathf.Approximately(follower.normalizedPosition.y, target.normalizedPosition.y))
            {
                return true;
            }
            return false;
        }
    }
}
