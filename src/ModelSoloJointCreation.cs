/*
 * Menu for turning parts of the soloed custom model into articulation joints and back. UpdateView
 * runs on Configure and on every selection change, setting one of three states: disabled, convert
 * or clear. Convert is allowed only for non-root CustomModels, and clear only when every top-level
 * part is already an ArticulationJoint. The click handlers add or remove a JointConversionPoint on
 * the soloed model by ModelInternalPath. They then resync the soloed top-level model and flip to
 * the opposite state.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using UnityEngine;

public class ModelSoloJointCreation : BaseMenu
{
    [SerializeField] private JalveVioButton createJointButton;
    [SerializeField] private JalveVioButton clearButton;

    public override void Configure()
    {
        base.Configure();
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

        // With nothing selected, neither conversion nor clearing applies.
        if (currentSelection.Count == 0)
        {
            SetDisabled();
            return;
        }
        else if (currentSelection.Count == 1)
        {
            if (currentSelection[0] is CustomModel customModel)
            {
                // A root model cannot be converted into a joint.
                if (customModel.isRoot)
                {
                    SetDisabled();
                }
                else
                {
                    SetConvert();
                }
            }
            else if (currentSelection[0] is ArticulationJoint articulationJoint)
            {
                // A single joint can only have its conversion cleared.
                SetClear();
            }
            else
            {
                SetDisabled();
            }
        }
        else
        {
            // With several parts selected, only the top-level parts are checked. For example, a
            // joint plus a non-root model gives convert, while a joint plus a root model gives
            // disabled.
            List<Part> topLevel = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());

            bool hasAllJoints = true;
            foreach (Part part in topLevel)
            {
                // Any part that is neither a model nor a joint disables the menu at once.
                if (part is not CustomModel && part is not ArticulationJoint)
                {
                    SetDisabled();
                    return;
                }
                else if (part is not ArticulationJoint)
                {
                    hasAllJoints = false;
                    continue;
                }
            }

            if (hasAllJoints)
            {
                SetClear();
            }
            else
            {
                // Mixed or all-model selections are checked again, so a root model anywhere in the
                // list blocks conversion.
                foreach(Part part in topLevel)
                {
                    if(part is CustomModel customModel && customModel.isRoot)
                    {
                        SetDisabled();
                        return;
                    }
                }

                SetConvert();
            }
        }
    }

    private void SetDisabled()
    {
        createJointButton.gameObject.SetActive(true);
        createJointButton.desiredInteractableState = false;
        clearButton.gameObject.SetActive(false);

    }

    private void SetClear()
    {
        createJointButton.gameObject.SetActive(false);
        clearButton.gameObject.SetActive(true);
    }

    private void SetConvert()
    {
        createJointButton.gameObject.SetActive(true);
        createJointButton.desiredInteractableState = true;
        clearButton.gameObject.SetActive(false);
    }

    public void HandleCreateJointClick()
    {
        CustomModelMedia soloModel = CustomModelManager.Instance.soloedModel;

        List<Part> topLevel = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());
        foreach(Part part in topLevel)
        {
            // Only CustomModels get a conversion point; any joints in the selection are skipped.
            if(part is CustomModel customModel)
            {
                CustomModelMedia.JointConversionPoint point = new CustomModelMedia.JointConversionPoint();
                point.path = customModel.ModelInternalPath;

                soloModel.AddConversion(point);
            }
        }

        CustomModelManager.Instance.SyncronizeModel(CustomModelManager.Instance.soloedTopLevelPart as CustomModel);

        SetClear();
    }

    public void HandleClearClicked()
    {
        CustomModelMedia soloModel = CustomModelManager.Instance.soloedModel;

        List<Part> topLevel = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());
        foreach (Part part in topLevel)
        {
            // Only joints have their conversion removed, looked up by their path.
            if (part is ArticulationJoint)
            {
                soloModel.RemoveConversion(part.ModelInternalPath);
            }
        }

        CustomModelManager.Instance.SyncronizeModel(CustomModelManager.Instance.soloedTopLevelPart as CustomModel);

        // Assumes the removal succeeded and shows convert directly, rather than running
        // UpdateView.
        SetConvert();
    }
}
