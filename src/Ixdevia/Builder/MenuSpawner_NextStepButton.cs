/*
 * Shows the next-step button when a chapter starts and hides it when the chapter ends. It
 * subscribes in Awake and unsubscribes in OnDestroy, so the static relays keep no handler of a
 * destroyed object.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;

namespace Ixdevia.Builder
{
    public class MenuSpawner_NextStepButton : BaseMenuSpawnerBuilder
    {
        protected override void Awake()
        {
            base.Awake();
            Event_ChapterStarted.onEventFired += OnChapterStarted;
            Event_EndChapter.onEventFired += OnChapterEnded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Event_ChapterStarted.onEventFired -= OnChapterStarted;
            Event_EndChapter.onEventFired -= OnChapterEnded;
        }

        private void OnChapterStarted(Event_ChapterStartedArguments obj)
        {
            // The IsShown check stops a repeated chapter start from showing the button a second
            // time.
            if (!IsShown)
            {
                Show(true);
            }
        }

        private void OnChapterEnded(Event_EndChapterArguments obj)
        {
            if (IsShown)
            {
                Hide(true);
            }
        }
    }
}
