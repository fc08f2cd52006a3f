/*
 * A chapter holds its steps as inactive template children and plays them one at a time by cloning
 * a template into a live step. Configure gathers and deactivates the templates; StartChapter
 * starts step 0 and subscribes to the step-completed event, whose handler resolves the next step
 * to an index and starts it. Only one spawned step exists at a time, and Dispose unsubscribes and
 * destroys it.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Ixdevia.Builder
{
    public class InstructionChapter : MonoBehaviour
    {
        [Serializable]
        public class ChapterPartWithQuantity
        {
            public int quantity;
            public SelectableComponentDetails componentDetails;
        }
        public string chapterName;

        public Sprite chapterSprite;

        [HideInInspector]
        public InstructionProject parentProject;

        int currentStepIndex;

        List<BaseInstructionStep> steps = new List<BaseInstructionStep>();

        BaseInstructionStep spawnedStep;

        public ChapterPartWithQuantity[] partsWithQuantity;

        public string chapterProgressKey;

        public void Configure(InstructionProject parentProject)
        {
            this.parentProject = parentProject;
            // Only direct children carrying a step are taken, in sibling order; entries are
            // appended without clearing, so each call adds them again.
            for (int i = 0; i < transform.childCount; i++)
            {
                BaseInstructionStep childStep = transform.GetChild(i).gameObject.GetComponent<BaseInstructionStep>();
                if (childStep != null)
                {
                    this.steps.Add(childStep);
                    childStep.Configure(this);
                    // Templates stay inactive so their Update never runs; only clones are played.
                    childStep.gameObject.SetActive(false);
                }
            }
        }

        public void Dispose()
        {
            Event_StepCompletedClear.onEventFired -= HandleStepCompletedClear;
            foreach (BaseInstructionStep step in steps)
            {
                step.Dispose();
            }
            if(spawnedStep != null)
            {
                spawnedStep.Dispose();
                Destroy(spawnedStep.gameObject);
            }
               
        }

        public void StartChapter()
        {
            StartStep(0);
            Event_StepCompletedClear.onEventFired += HandleStepCompletedClear;
            Event_ChapterStarted.CastEvent(new Event_ChapterStartedArguments(this));
        }

        public void StartStep(int stepIndex)
        {
            ClearCurrentStep();
            currentStepIndex = stepIndex;
            // The clone is made from an inactive template, so it stays inactive until its own
            // StartStep activates it.
            GameObject stepObj = Instantiate(steps[stepIndex].gameObject, transform);
            spawnedStep = stepObj.GetComponent<BaseInstructionStep>();
            spawnedStep.Configure(this);
            spawnedStep.StartStep(this);
        }

        public int GetNumberSteps()
        {
            return steps.Count;
        }

        public int GetCurrentStepIndex()
        {
            return currentStepIndex;
        }

        /// <summary>
        /// original returns the template at the current index instead of the live clone.
        /// </summary>
        public BaseInstructionStep GetCurrentStep(bool original = false)
        {
            if (original)
            {
                return steps[GetCurrentStepIndex()];
            }
            else
            {
                return spawnedStep;
            }
        }

        public BaseInstructionStep GetStep(int index)
        {
            return steps[index];
        }

        /// <summary>
        /// The live clone is not in the list, so a second pass matches by stepName and returns the
        /// first template with that name; -1 when nothing matches.
        /// </summary>
        public int GetStepIndex(BaseInstructionStep step)
        {
            if (steps.Contains(step))
            {
                return steps.IndexOf(step);
            }
            foreach(BaseInstructionStep checkStep in steps)
            {
                if(checkStep.stepName == step.stepName) return steps.IndexOf(checkStep);
            }
            return -1;
        }

        public BaseInstructionStep GetStepAfterStep(BaseInstructionStep step)
        {
            // An unmatched step gives -1 + 1 = 0, so the first step is returned; the last step
            // gives null.
            int checkIndex = GetStepIndex(step) + 1;
            if(checkIndex < steps.Count)
            {
                return steps[checkIndex];
            }
            return null;
        }

        public BaseInstructionStep GetStepBeforeStep(BaseInstructionStep step)
        {
            int checkIndex = GetStepIndex(step) - 1;
            if (checkIndex >= 0)
            {
                return steps[checkIndex];
            }
            return null;
        }

        void ClearCurrentStep()
        {
            if(spawnedStep != null)
            {
                spawnedStep.Dispose();
                Destroy(spawnedStep.gameObject);
                spawnedStep = null;
            }
        }

        /// <summary>
        /// nextStep must resolve to a step of this chapter, by reference or name; an index of -1
        /// would throw in StartStep.
        /// </summary>
        private void HandleStepCompletedClear(Event_StepCompletedClearArguments args)
        {
            ClearCurrentStep();
            StartStep(GetStepIndex(args.nextStep));
        }
    }
}
