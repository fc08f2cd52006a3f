using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Ixdevia.Builder
{
    /// <summary>
    /// desiredSubbeat drives the sub-beats: its integer part selects the active beat, and a value
    /// below zero selects none.
    /// </summary>
    public class BaseInstructionStep : MonoBehaviour
    {
        [HideInInspector]
        public InstructionChapter parentChapter;

        [HideInInspector]
        public List<SelectableComponentDetails> componentDetails = new List<SelectableComponentDetails>();

        [SerializeField]
        public string stepName;

        [SerializeField]
        public bool showYou = false;

        [SerializeField]
        public bool hasCameraStartOverride;
        [EasyEditor.Visibility("hasCameraStartOverride", true)]
        [SerializeField]
        public Vector3 cameraStartOverride = Vector3.zero;
        [EasyEditor.Visibility("hasCameraStartOverride", true)]
        [SerializeField]
        public float cameraYStartOverride = 0;

        [SerializeField]
        public float desiredSubbeat = -1;

        [HideInInspector]
        public List<InstructionStepSubBeat> subBeatContainers;
        protected int currentSubBeat = -1;

        public bool paused = false;

        public virtual bool Ready { get { return true; } }

        public virtual bool CanProgress { get { return true; } }

        public virtual bool SubBeatPaused { get { return false; } }

        public virtual void Configure(InstructionChapter parentChapter)
        {
            this.parentChapter = parentChapter;
            // Sub-beats are gathered in hierarchy order, inactive ones too: a step is configured
            // before StartStep activates it.
            subBeatContainers = this.gameObject.GetComponentsInChildren<InstructionStepSubBeat>(true).ToList();
        }

        public virtual void Dispose()
        {

        }

        public virtual void StartStep(InstructionChapter parentChapter)
        {
            this.parentChapter = parentChapter;
            this.gameObject.SetActive(true);
            // Details are kept unique, so components sharing one details object add it once.
            List<SelectableComponent> components = gameObject.GetComponentsInChildren<SelectableComponent>().ToList();
            foreach (SelectableComponent component in components)
            {
                if (componentDetails.Contains(component.ComponentDetails)) continue;
                componentDetails.Add(component.ComponentDetails);
            }
            Event_StepStarted.CastEvent(new Event_StepStartedArguments(this, parentChapter.GetCurrentStepIndex()));
            if (showYou)
            {
                Event_ShowYou.CastEvent(new Event_ShowYouArguments(true, false));
            }
        }

        /// <summary>
        /// Floor of 2.7 is beat 2, and indexes past the end clamp to the last beat. A beat
        /// activates only when the index changes, so its events fire once.
        /// </summary>
        protected virtual void Update()
        {
            int checkIndex = Mathf.FloorToInt(desiredSubbeat);

            if (checkIndex >= subBeatContainers.Count) checkIndex = subBeatContainers.Count - 1;
            if (checkIndex != currentSubBeat)
            {
                ActivateSubBeat(checkIndex);
            }
        }

        protected void ActivateSubBeat(int index)
        {
            currentSubBeat = index;
            if (currentSubBeat >= 0)
            {
                InstructionStepSubBeat subBeat = subBeatContainers[currentSubBeat];
                if (subBeat.hasText)
                {
                    if (subBeat.hasChar)
                        Event_StepTextChanged.CastEvent(new Event_StepTextChangedArguments(subBeat.stepText, subBeat.charAnimID, subBeat.textColor, subBeat.bgColor));
                    else
                        Event_StepTextChanged.CastEvent(new Event_StepTextChangedArguments(subBeat.stepText, null, new Color(), new Color()));
                }

                if (subBeat.hasSelection)
                {
                    Event_SelectableComponentGroupSelection.CastEvent(new Event_SelectableComponentGroupSelectionArguments(subBeat.GetComponents()));
                }

                if (subBeat.hasCamera)
                {
                    // Camera moves take 1 second unless the beat overrides the time.
                    float time = 1.0f;
                    if (subBeat.shouldOverrideTime)
                    {
                        time = subBeat.overrideTime;
                    }
                    CameraControl.Instance.GoTo(subBeat.desiredPosition, subBeat.desiredYPosition, time);
                }

                if (subBeat.showYou)
                {
                    Event_ShowYou.CastEvent(new Event_ShowYouArguments(true, false));
                }
                else if (subBeat.hideYou)
                {
                    Event_ShowYou.CastEvent(new Event_ShowYouArguments(false, false));
                }
            }
            else
            {
                // With no active beat, text and selection are cleared, and the camera returns to
                // the step's override pose if one is set.
                Event_StepTextChanged.CastEvent(new Event_StepTextChangedArguments(string.Empty, null, new Color(), new Color()));
                Event_SelectableComponentGroupSelection.CastEvent(new Event_SelectableComponentGroupSelectionArguments(new List<SelectableComponent>()));
                if (hasCameraStartOverride)
                {
                    CameraControl.Instance.GoTo(cameraStartOverride, cameraYStartOverride, 1.0f);
                }
            }
        }

        protected virtual void SetStepCompletable()
        {

        }

        /// <summary>
        /// Tints the grid background with completeColor. The next step start or chapter end
        /// restores normalColor.
        /// </summary>
        public void SetChapterComplete()
        {
            CameraControl.Instance.SetColor(CameraControl.Instance.completeColor, 0.5f);
        }
    }
}
