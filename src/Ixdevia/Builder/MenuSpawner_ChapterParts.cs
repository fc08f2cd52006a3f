/*
 * Shows the chapter parts list while a chapter runs, but only for projects whose showChapterParts
 * is set. The list appears on chapter start and on any step start that is not a scrubbable video
 * step. It hides on chapter end or on a scrubbable video step. Each fresh copy is configured with
 * the chapter's parts right after Show.
 */
using UnityEngine;

namespace Ixdevia.Builder
{
    public class MenuSpawner_ChapterParts : BaseMenuSpawnerBuilder
    {
        protected override void Awake()
        {
            base.Awake();
            Event_ChapterStarted.onEventFired += OnChapterStarted;
            Event_EndChapter.onEventFired += OnChapterEnded;
            Event_StepStarted.onEvent_StepStarted += OnStepStarted;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Event_ChapterStarted.onEventFired -= OnChapterStarted;
            Event_EndChapter.onEventFired -= OnChapterEnded;
            Event_StepStarted.onEvent_StepStarted -= OnStepStarted;

        }



        private void OnChapterStarted(Event_ChapterStartedArguments obj)
        {
            if(!obj.chapter.parentProject.showChapterParts)
                return;

            if (!IsShown)
            {
                // Configure follows Show only inside the !IsShown branch, so a list already on
                // screen keeps its cells and is not filled twice.
                Show();
                (clone as Menu_ChapterParts).Configure(obj.chapter);
            }
        }

        private void OnChapterEnded(Event_EndChapterArguments obj)
        {
            if (!obj.chapter.parentProject.showChapterParts)
                return;

            if (IsShown)
            {
                Hide();
            }
        }

        private void OnStepStarted(Event_StepStartedArguments obj)
        {
            if (!obj.step.parentChapter.parentProject.showChapterParts)
                return;

            // Video steps hide the list, so a chapter that alternates between video and other
            // steps respawns and refills the list each time it returns to a non-video step.
            if (obj.step is InstructionStep_ScrubbableVideo)
            {
                if(IsShown)
                {
                    Hide();
                }
            }
            else if(!IsShown)
            {
                Show();
                (clone as Menu_ChapterParts).Configure(obj.step.parentChapter);
            }
        }

    }
}
