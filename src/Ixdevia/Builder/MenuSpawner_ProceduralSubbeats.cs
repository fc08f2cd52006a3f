/*
 * Shows the subbeat menu when step content starts for an InstructionStep_ProceduralSubbeats. It
 * hides the menu on any of four other signals: a cleared step, a step back, a jump to another
 * step, or the end of the chapter. Handlers are added in Awake and removed one for one in
 * OnDestroy, because the relays are static and would otherwise keep calling a destroyed spawner.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;

namespace Ixdevia.Builder
{
    public class MenuSpawner_ProceduralSubbeats : BaseMenuSpawnerBuilder
    {
        protected override void Awake()
        {
            Event_StepContentStarted.onEventFired += onEvent_StepContentStarted;
            Event_StepCompletedClear.onEventFired += onEvent_StepCompletedClear;
            Event_StepBack.onEventFired += onEventStepBack;
            Event_StepTo.onEventFired += OnStepTo;
            Event_EndChapter.onEventFired += OnChapterEnd;
        }

        protected override void OnDestroy()
        {
            Event_StepContentStarted.onEventFired -= onEvent_StepContentStarted;
            Event_StepCompletedClear.onEventFired -= onEvent_StepCompletedClear;
            Event_StepBack.onEventFired -= onEventStepBack;
            Event_StepTo.onEventFired -= OnStepTo;
            Event_EndChapter.onEventFired -= OnChapterEnd;
        }

        private void OnChapterEnd(Event_EndChapterArguments obj)
        {
            if (IsShown)
            {
                Hide(true);
            }
        }

        private void onEvent_StepCompletedClear(Event_StepCompletedClearArguments args)
        {
            if(IsShown)
            {
                Hide(true);
            } 
        }

        private void onEvent_StepContentStarted(Event_StepContentStartedArguments args)
        {
            // Other step types are ignored here, so a menu shown for an earlier step stays until
            // one of the hide signals arrives.
            if (args.step is InstructionStep_ProceduralSubbeats)
            {
                // Configure below runs whether or not the menu was already shown, so every
                // matching start configures the menu again.
                if (!IsShown)
                {
                    Show(true);
                }

                (clone as Menu_ProceduralSubbeats).Configure(args.step as InstructionStep_ProceduralSubbeats);
            } 
        }

        private void onEventStepBack(Event_StepBackArguments obj)
        {
            if (IsShown)
            {
                Hide(true);
            }
        }

        private void OnStepTo(Event_StepToArguments obj)
        {
            if (IsShown)
            {
                Hide(true);
            }
        }
    }
}
