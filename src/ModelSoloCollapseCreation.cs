/*
 * Menu for marking parts of the soloed custom model as collapse points. UpdateView runs on
 * Configure and on each part selection change. It picks one of three button states: disabled,
 * insert (collapse button usable) or clear (clear button shown). The click handlers add or remove
 * a collapse on the soloed model for each top-level selected part, then resync the soloed
 * top-level model. They then switch to the opposite state without reading the selection again.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using UnityEngine;

public class ModelSoloCollapseCreation : BaseMenu
{
    [SerializeField] private JalveVioButton collapseButton;
    [SerializeField] private JalveVioButton clearButton;

    public override void Configure()
    {
        base.Configure();
        // Subscribed here and unsubscribed in OnDestroy.
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
        UpdateView();


    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
        }
    }

    private void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        UpdateView();
    }

    private void UpdateView()
    {
        List<Part> currentSelection = SelectionUtil.CurrentSelectionToParts();

        // With nothing selected, no collapse action applies.
        if(currentSelection.Count == 0)
        {
            SetDisabled();
            return;
        }
        else if (currentSelection.Count == 1)
        {
            // A single selected part must be a CustomModel; its own isCollapsePoint flag decides
            // between clear and insert.
            if (currentSelection[0] is CustomModel customModel)
            {
                if (customModel.isCollapsePoint)
                {
                    SetClearCollapse();
                }
                else
                {
                    SetInsertCollapse();
                }
            }
            else
            {
                SetDisabled();
            }
        }
        else
        {
            // With several parts selected, only the returned top-level parts are checked. Any part
            // that is not a CustomModel disables the menu at once. Clear is offered only if every
            // part is already a collapse point, otherwise insert; for example, two models with one
            // already collapsed gives insert. An empty top-level list leaves hasAllCollapsePoints
            // true and shows clear.
            List<Part> topLevel = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());

            
            bool hasAllCollapsePoints = true;
            foreach (Part part in topLevel)
            {
                if (part is not CustomModel)
                {
                    SetDisabled();
                    return;
                }
                else if(!((CustomModel)part).isCollapsePoint)
                {
                    hasAllCollapsePoints = false;
                    continue;
                }
            }

            if (hasAllCollapsePoints)
            {
                SetClearCollapse();
            }
            else
            {
                SetInsertCollapse();
            }
        }
    }

    private void SetDisabled()
    {
        collapseButton.gameObject.SetActive(true);
        // The collapse button stays visible but non-interactable, so the slot is not left empty.
        collapseButton.desiredInteractableState = false;
        clearButton.gameObject.SetActive(false);

    }

    private void SetClearCollapse()
    {
        collapseButton.gameObject.SetActive(false);
        clearButton.gameObject.SetActive(true);
    }

    private void SetInsertCollapse()
    {
        collapseButton.gameObject.SetActive(true);
        collapseButton.desiredInteractableState = true;
        clearButton.gameObject.SetActive(false);
    }

    public void HandleCollapseClick()
    {
        CustomModelMedia soloModel = CustomModelManager.Instance.soloedModel;

        List<Part> topLevel = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());
        foreach (Part part in topLevel)
        {
            // Each part is recorded on the soloed model by its ModelInternalPath.
            soloModel.AddCollapse(part.ModelInternalPath);
        }

        // The soloed top-level part is cast with as, so a part that is not a CustomModel is passed
        // as null.
        CustomModelManager.Instance.SyncronizeModel(CustomModelManager.Instance.soloedTopLevelPart as CustomModel);

        // Assumes the add succeeded and shows clear directly, rather than running UpdateView.
        SetClearCollapse();
    }

    public void HandleClearClicked()
    {
        CustomModelMedia soloModel = CustomModelManager.Instance.soloedModel;

        List<Part> topLevel = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());
        foreach (Part part in topLevel)
        {
            soloModel.RemoveCollapse(part.ModelInternalPath);
        }

        CustomModelManager.Instance.SyncronizeModel(CustomModelManager.Instance.soloedTopLevelPart as CustomModel);

        SetInsertCollapse();
    }
}
