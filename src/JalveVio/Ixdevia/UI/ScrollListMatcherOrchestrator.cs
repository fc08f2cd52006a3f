/*
 * Drives every registered ScrollListMatcher once per frame. All matchers size their content first,
 * and then all of them copy scroll positions, so each scroll copy sees content already resized in
 * the same pass. OnAllMatchersComplete is raised after every pass, whether or not anything
 * changed. ForceReevaluate lets other code run a pass outside Update, optionally only when some
 * matcher still reports pending work.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace JalveVio.Ixdevia.UI
{
    public class ScrollListMatcherOrchestrator : MonoBehaviour
    {

        private List<ScrollListMatcher> allInstances = new List<ScrollListMatcher>();

        /// <summary>
        /// Assigned in Awake, which matchers rely on when they register from Start.
        /// </summary>
        public static ScrollListMatcherOrchestrator instance;

        //invoked when all registered instances of the ScrollListMatcher complete their adjustments
        public static Action OnAllMatchersComplete;

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// True when no matcher needs a scroll or size update, which includes the case of an empty
        /// list.
        /// </summary>
        public bool MatchersComplete
        {
            get
            {
                foreach (ScrollListMatcher matcher in allInstances)
                {
                    if (matcher.ShouldScroll())
                    {
                        return false;
                    }
                    if (matcher.ShouldSize())
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void Register(ScrollListMatcher scrollListMatcher, bool register)
        {
            // The Contains checks keep each matcher listed at most once; removing a matcher that
            // is not listed does nothing.
            if (register && !allInstances.Contains(scrollListMatcher))
            {
                allInstances.Add(scrollListMatcher);
            }
            if (!register && allInstances.Contains(scrollListMatcher))
            {
                allInstances.Remove(scrollListMatcher); 
            }
        }

        void Update()
        {
            Evaluate();
        }

        private void Evaluate()
        {
            foreach (ScrollListMatcher matcher in allInstances)
            {
                matcher.DoSize();
            }

            foreach (ScrollListMatcher matcher in allInstances)
            {
                matcher.DoScroll();
            }

            OnAllMatchersComplete?.Invoke();
        }

        public void ForceReevaluate(bool doCheck)
        {
            // With doCheck true the pass is skipped when every matcher is already up to date; with
            // false it always runs.
            if (doCheck && MatchersComplete)
            {
                return;
            }

            Evaluate();
        }
    }

    

    
}
