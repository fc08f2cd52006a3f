/*
 * Spawns the chapter back menu when any chapter starts and hides it when a chapter ends, on top of
 * the base spawner's app-start handling.
 */
using UnityEngine;

namespace Ixdevia.Builder
{
    public class MenuSpawner_ChapterBack : BaseMenuSpawnerBuilder
    {
        protected override void Awake()
        {
            // Base Awake and OnDestroy are both called, so the app-start subscription is added and
            // removed in pairs.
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
            if (!IsShown)
            {
                Show();
            }
        }

        private void OnChapterEnded(Event_EndChapterArguments obj)
        {
            if (IsShown)
            {
                Hide();
            }
        }
    }
}
