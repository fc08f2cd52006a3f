/*
 * Tutorial steps that become ready only when a monitor behaviour sees the user do something. Each
 * monitor holds a step, which must be a TutorialInstructionStep because the result of the cast is
 * used directly. When triggered, a monitor sets tutorialComplete and casts
 * Event_StepReadyToComplete. The camera monitors register a callback with CameraControl when
 * enabled and abort it when disabled. The part-click monitor listens for two click events, and
 * TutorialStepMonitor_You completes on the frame after it is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Utility;
using Newtonsoft.Json;

namespace Ixdevia.Builder
{
    public class TutorialInstructionStep : BaseInstructionStep
    {
        public bool tutorialComplete;

        /// <summary>
        /// Stays false until a monitor sets tutorialComplete.
        /// </summary>
        public override bool Ready => tutorialComplete;
    }

    public class TutorialStepMonitor_CameraDrag : MonoBehaviour
    {
        public BaseInstructionStep step;
        public void OnEnable()
        {
            // Passing true is the only difference from the zoom monitor's call.
            CameraControl.Instance.MonitorDragForTutorial(true, () =>
            {
                (step as TutorialInstructionStep).tutorialComplete = true;
                // The flag is set before the event, so the step already reads as Ready when
                // listeners handle it.
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(step));

            });
        }

        public void OnDisable()
        {
            // The instance may already be gone when objects are torn down, and the abort is
            // skipped then.
            if (CameraControl.Instance != null)
            {
                CameraControl.Instance.AbortMonitorDragForTutorial();
            }
        }
    }
    public class TutorialStepMonitor_CameraZoom : MonoBehaviour
    {
        public BaseInstructionStep step;
        public void OnEnable()
        {
            // Same as the drag monitor, but passes false.
            CameraControl.Instance.MonitorDragForTutorial(false, () =>
            {
                (step as TutorialInstructionStep).tutorialComplete = true;
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(step));
            });
        }

        public void OnDisable()
        {
            if (CameraControl.Instance != null)
            {
                CameraControl.Instance.AbortMonitorDragForTutorial();
            }
        }
    }

    public class TutorialStepMonitor_PartClick : MonoBehaviour
    {
        public BaseInstructionStep step;
        public void OnEnable()
        {
            Event_SelectableComponentClick.onEventFired += OnPartClick;
            Event_SelectableComponentChapterListClick.onEventFired += OnPartChapterListClick;
        }

        private void OnPartClick(Event_SelectableComponentClickArguments obj)
        {
            // Clicks with no component are ignored.
            if (obj.selectableComponent != null)
            {
                (step as TutorialInstructionStep).tutorialComplete = true;
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(step));
                // Unsubscribes at once, so later clicks do not complete the step again.
                OnDisable();
            }
        }

        private void OnPartChapterListClick(Event_SelectableComponentChapterListClickArguments obj)
        {
            // Chapter-list clicks count only when they carry component details.
            if (obj.componentDetails != null)
            {

                (step as TutorialInstructionStep).tutorialComplete = true;
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(step));
                OnDisable();
            }
        }

        public void OnDisable()
        {
            Event_SelectableComponentClick.onEventFired -= OnPartClick;
            Event_SelectableComponentChapterListClick.onEventFired -= OnPartChapterListClick;
        }
    }

    public class TutorialStepMonitor_You : MonoBehaviour
    {
        public BaseInstructionStep step;
        public void OnEnable()
        {
            // Deferred by one frame; the flag is set before the ready event is cast.
            DelayedCallManager.Instance.NextFrameCall(() =>
            {
                (step as TutorialInstructionStep).tutorialComplete = true;
                Event_ShowYou.CastEvent(new Event_ShowYouArguments(true, true));
                Event_StepReadyToComplete.CastEvent(new Event_StepReadyToCompleteArguments(step));
            });
        }
    }
}
