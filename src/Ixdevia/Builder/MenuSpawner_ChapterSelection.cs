/*
 * Keeps the chapter selection menu open whenever no chapter is running: it hides on chapter start
 * and shows again on chapter end. The base Show and Hide ignore repeated calls, so these handlers
 * need no state check.
 */
using UnityEngine;

namespace Ixdevia.Builder
{
    public class MenuSpawner_ChapterSelection : BaseMenuSpawnerBuilder
    {
        protected override void Awake()
        {
            base.Awake();
            Event_ChapterStarted.onEventFired += OnChapterStarted;
            Event_EndChapter.onEventFired += OnChapterEnd;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Event_ChapterStarted.onEventFired -= OnChapterStarted;
            Event_EndChapter.onEventFired -= OnChapterEnd;
        }

        private void OnChapterEnd(Event_EndChapterArguments obj)
        {
            Show();
        }

        private void OnChapterStarted(Event_ChapterStartedArguments obj)
        {
            Hide();
        }
    }
}
