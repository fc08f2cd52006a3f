/*
 * Lists a chapter's steps in a dropdown and turns a pick into a step-to request, while
 * step-started events keep the shown selection in line with the step that is running.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;
using TMPro;

namespace Ixdevia.Builder
{
    public class Menu_StepSelection : BaseMenuBuilder
    {
        private InstructionChapter selectedChapter;

        [SerializeField]
        private TMP_Dropdown dropdown;

        public void Configure(InstructionChapter chapter)
        {
            selectedChapter = chapter;
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

            for (int i = 0; i < chapter.GetNumberSteps(); i++)
            {
                // Rich-text label: for example, i = 2 gives "Step 3." in the highlight font and
                // color, followed by that step's name.
                string optionText = "<font=\"Quicksand-Bold SDF\"><color=#57ceff>Step " + (i + 1) + ".</font></color> " + chapter.GetStep(i).stepName;
                options.Add(new TMP_Dropdown.OptionData(optionText));
            }

            dropdown.ClearOptions();
            dropdown.AddOptions(options);
            dropdown.value = 0;
        }

        public override void Configure()
        {
            base.Configure();
            Event_StepStarted.onEvent_StepStarted += OnEventStepStarted;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Event_StepStarted.onEvent_StepStarted -= OnEventStepStarted;
        }

        private void OnEventStepStarted(Event_StepStartedArguments args)
        {
            // SetValueWithoutNotify moves the selection without raising the dropdown's
            // value-changed callback.
            dropdown.SetValueWithoutNotify(args.stepIndex);
        }

        public void SetStep(int val)
        {
            // The index is captured before Event_StepTo is cast, so the silent reset below
            // restores the step that was current when the user picked.
            int currentIndex = selectedChapter.GetCurrentStepIndex();

            Event_StepTo.CastEvent(new Event_StepToArguments(selectedChapter.GetStep(val), selectedChapter.GetCurrentStep(true)));

            dropdown.SetValueWithoutNotify(currentIndex);
        }
    }
}
