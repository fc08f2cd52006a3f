/*
 * One row of the chapter parts list, showing the quantity and the part name, such as "3x" followed
 * by the name. Its color and clickability follow the chapter's current step: parts used by that
 * step are interactable in inStepColor, and all others are disabled in notInStepColor. The row
 * highlights itself when a scene click, a group selection or a list click matches its part.
 * Clicking the row casts the list-click event that every row, the info menu and its spawner react
 * to.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ixdevia.Builder
{
    public class Menu_ChapterPartsCell : MonoBehaviour
    {

        [SerializeField]
        TextMeshProUGUI partNameText;
        [SerializeField]
        Button button;
        [SerializeField]
        Color inStepColor = Color.black;
        [SerializeField]
        Color selectedColor = Color.black;
        [SerializeField]
        Color notInStepColor = Color.black;
        [SerializeField]
        GameObject selectedObject;

        InstructionChapter.ChapterPartWithQuantity partWithQuantity;
        InstructionChapter chapter;
        /// <summary>
        /// Cached by UpdateColor so that Deselect can return to the right step color.
        /// </summary>
        bool inStep;

        public void Configure(InstructionChapter.ChapterPartWithQuantity partWithQuantity, InstructionChapter chapter)
        {
            this.chapter = chapter;
            this.partWithQuantity = partWithQuantity;
            partNameText.text = partWithQuantity.quantity.ToString() + "x " + partWithQuantity.componentDetails.componentName;
            // Handlers are attached here, so Configure is meant to run once per cell. OnDestroy
            // detaches them; for the never-configured template, detaching does nothing.
            Event_StepStarted.onEvent_StepStarted += OnEventStepStarted;
            Event_SelectableComponentClick.onEventFired += OnSelectableComponentClick;
            Event_SelectableComponentGroupSelection.onEventFired += OnSelectableComponentGroupSelected;
            Event_SelectableComponentChapterListClick.onEventFired += OnChapterListPartClick;
            UpdateColor();
        }

        public void OnDestroy()
        {
            Event_StepStarted.onEvent_StepStarted -= OnEventStepStarted;
            Event_SelectableComponentGroupSelection.onEventFired -= OnSelectableComponentGroupSelected;
            Event_SelectableComponentClick.onEventFired -= OnSelectableComponentClick;
            Event_SelectableComponentChapterListClick.onEventFired -= OnChapterListPartClick;
        }

        private void OnEventStepStarted(Event_StepStartedArguments args)
        {
            UpdateColor();
        }

        private void UpdateColor()
        {
            // Checks the part against the current step's component list. Each new step re-runs
            // this, which also clears any selection highlight below.
            if (chapter.GetCurrentStep(false).componentDetails.Contains(partWithQuantity.componentDetails))
            {
                button.interactable = true;
                partNameText.color = inStepColor;
                inStep = true;
            }
            else
            {
                button.interactable = false;
                partNameText.color = notInStepColor;
                inStep = false;
            }
            selectedObject.SetActive(false);
        }

        private void OnSelectableComponentClick(Event_SelectableComponentClickArguments args)
        {
            // A matching click is ignored while the arguments mark the chapter list as blocked,
            // and the row falls back to its unselected color.
            if (args.selectableComponent != null && args.selectableComponent.ComponentDetails == partWithQuantity.componentDetails && !args.chapterListBlocked)
            {
                Select();
            }
            else
            {
                Deselect();
            }
        }

        private void OnSelectableComponentGroupSelected(Event_SelectableComponentGroupSelectionArguments args)
        {
            foreach (var selectedComponent in args.components)
            {
                // Selects the row if any member of the group matches its part; an empty group
                // deselects it.
                if (selectedComponent.ComponentDetails == partWithQuantity.componentDetails)
                {
                    Select();
                    return;
                }
            }
            Deselect();
        }

        private void Select()
        {
            partNameText.color = selectedColor;
            selectedObject.SetActive(true);
        }

        private void Deselect()
        {
            partNameText.color = inStep ? inStepColor : notInStepColor;
            selectedObject.SetActive(false);
        }

        public void HandleClick()
        {        
            // Every row, including this one, receives this event, and only the row whose part
            // matches selects itself.
            Event_SelectableComponentChapterListClick.CastEvent(new Event_SelectableComponentChapterListClickArguments(partWithQuantity.componentDetails));
        }

        private void OnChapterListPartClick(Event_SelectableComponentChapterListClickArguments args)
        {
            if (args.componentDetails == partWithQuantity.componentDetails)
            {
                Select();
            }
            else
            {
                Deselect(); 
            }
        }
    }
}
