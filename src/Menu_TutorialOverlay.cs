/*
 * Runs one tutorial sequence step by step. Each step shows either the video window or the text
 * window. A step with a trigger starts a monitor that advances the sequence when the user does the
 * awaited action. Monitors are created per trigger type and kept across consecutive steps with the
 * same trigger. They are disposed when the trigger type changes, when a step has no trigger, when
 * the menu closes or is destroyed, and when the monitor reports completion. Closing ends the
 * tutorial as not completed; a completing monitor or running out of steps ends it as completed.
 */
using System;
using JalveVio.Core.UI;
using UnityEngine;

public class Menu_TutorialOverlay : BaseMenu
{
    TutorialSequence sequence;

    [SerializeField]
    CanvasGroup textWindowCanvasGroup;

    [SerializeField]
    TutorialOverlay_TextWindow textWindow;

    [SerializeField]
    CanvasGroup videoWindowCanvasGroup;

    [SerializeField]
    TutorialOverlay_VideoWindow videoWindow;

    ITutorialTriggerMonitor triggerMonitor;
    /// <summary>
    /// Trigger type of the running monitor, or None when no monitor runs. Each new step compares
    /// against it to decide whether the monitor can be kept.
    /// </summary>
    TutorialSequenceStep.TutorialSequenceStepTrigger triggerInProgress = TutorialSequenceStep.TutorialSequenceStepTrigger.None;

    /// <summary>
    /// Starts at -1 so that the first SetStep(0) from Configure is not skipped as a repeat.
    /// </summary>
    int stepId = -1;

    public void Configure (TutorialSequence sequence)
    {
        this.sequence = sequence;
        // Both windows get the sequence before SetStep, because SetStep hands the step index to
        // one of them.
        textWindow.Configure(this, sequence);
        videoWindow.Configure(this, sequence);
        SetStep(0);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (triggerMonitor != null)
        {
            triggerMonitor.Dispose();
            triggerMonitor = null;
        }
    }

    public void Close()
    {
        if (triggerMonitor != null)
        {
            triggerMonitor.Dispose();
            triggerMonitor = null;
        }

        TutorialManager.Instance.EndTutorial(false);
    }

    /// <summary>
    /// Repeating the current step does nothing. Ids outside the step range are refused with a
    /// warning, so BackStep from step 0 stays on step 0.
    /// </summary>
    public void SetStep (int id)
    {
        if (id == stepId)
        {
            return;
        }

        if (id < 0 || id >= sequence.steps.Count)
        {
            Debug.LogWarning("out of tutorial step range");
            return;
        }
        
        stepId = id;

        // A non-empty video bundle path selects the video window; otherwise the text window shows.
        // The hidden window is both faded to zero and deactivated.
        if (sequence.steps[stepId].tutorialVideoAssetBundlePath != string.Empty)
        {
            textWindowCanvasGroup.alpha = 0;
            textWindowCanvasGroup.gameObject.SetActive(false);
            videoWindowCanvasGroup.alpha = 1;
            videoWindowCanvasGroup.gameObject.SetActive(true);
            videoWindow.SetStep(stepId);
        }
        else
        {
            textWindowCanvasGroup.alpha = 1;
            textWindowCanvasGroup.gameObject.SetActive(true);
            videoWindowCanvasGroup.alpha = 0;
            videoWindowCanvasGroup.gameObject.SetActive(false);
            textWindow.SetStep(stepId);
        }

        if (sequence.steps[stepId].stepTrigger != TutorialSequenceStep.TutorialSequenceStepTrigger.None)
        {
            // Consecutive steps with the same trigger keep the running monitor instead of
            // restarting it.
            if (sequence.steps[stepId].stepTrigger != triggerInProgress)
            {
                //new trigger monitor needed
                if (triggerMonitor != null)
                {
                    triggerMonitor.Dispose();
                    triggerMonitor = null;
                    triggerInProgress = TutorialSequenceStep.TutorialSequenceStepTrigger.None;
                }

                switch (sequence.steps[stepId].stepTrigger)
                {
                    case (TutorialSequenceStep.TutorialSequenceStepTrigger.GoToLearn):
                        triggerMonitor = new TutorialTriggerMonitor_GoToLearn();
                        break;
                    case (TutorialSequenceStep.TutorialSequenceStepTrigger.GoToHardware):
                        triggerMonitor = new TutorialTriggerMonitor_GoToHardware();
                        break;
                    case (TutorialSequenceStep.TutorialSequenceStepTrigger.EnableMotors):
                        triggerMonitor = new TutorialTriggerMonitor_EnableMotors();
                        break;
                    case (TutorialSequenceStep.TutorialSequenceStepTrigger.Calibrate):
                        triggerMonitor = new TutorialTriggerMonitor_Calibrate();
                        break;
                    case (TutorialSequenceStep.TutorialSequenceStepTrigger.GoToAnimate):
                        triggerMonitor = new TutorialTriggerMonitor_Animate();
                        break;
                    case (TutorialSequenceStep.TutorialSequenceStepTrigger.Play):
                        triggerMonitor = new TutorialTriggerMonitor_Play();
                        break;
                }

                triggerMonitor.Begin(OnTriggerMonitorComplete);
                triggerInProgress = sequence.steps[stepId].stepTrigger;
            }
        }
        else
        {
            if (triggerMonitor != null)
            {
                triggerMonitor.Dispose();
                triggerMonitor = null;
                triggerInProgress = TutorialSequenceStep.TutorialSequenceStepTrigger.None;
            }
        }

        
    }

    void OnTriggerMonitorComplete ()
    {
        // ShouldCompleteSequence is read before Dispose because the monitor is released right
        // after. Clearing triggerInProgress before NextStep means the next step creates a fresh
        // monitor even if it uses the same trigger.
        bool complete = triggerMonitor.ShouldCompleteSequence();
        triggerMonitor.Dispose();
        triggerMonitor = null;
        triggerInProgress = TutorialSequenceStep.TutorialSequenceStepTrigger.None;

        if (complete)
        {
            TutorialManager.Instance.EndTutorial(true);
        }
        else
        {
            // With three steps, a trigger on step index 2 gives 3 >= 3, so the tutorial ends as
            // completed instead of moving on.
            if ((stepId + 1) >= sequence.steps.Count)
            {
                TutorialManager.Instance.EndTutorial(true);
            }
            else
            {
                NextStep();
            }
        }
    }

    public void NextStep ()
    {
        SetStep(stepId + 1);
    }

    public void BackStep ()
    {
        SetStep(stepId - 1);
    }
}
