/*
 * Shows the step-selection menu on each chapter start, passing it that chapter to list, and hides
 * it when the chapter ends.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;

namespace Ixdevia.Builder
{
    public class MenuSpawner_StepSelection : BaseMenuSpawnerBuilder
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
            // Configure is called only in the branch that shows the menu, so a chapter start that
            // arrives while the menu is already shown leaves the old step list in place.
            if (!IsShown)
            {
                Show(true);
                (clone as Menu_StepSelection).Configure(obj.chapter);
            }
        }

        private void OnChapterEnded(Event_EndChapterArguments obj)
        {
            if(IsShown)
            {
                Hide(true);
            }
        }
    }
}
