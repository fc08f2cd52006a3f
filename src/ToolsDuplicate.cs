/*
 * Enables the duplicate button only while the part selection is non-empty and contains no locked
 * part, re-checking on every selection change, and forwards clicks to PartDepot.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class ToolsDuplicate : MonoBehaviour
{
    public Button duplicateButton;

    public void Start()
    {
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
        // The first value checks only the selection count; locked parts are first taken into
        // account on the next selection change.
        duplicateButton.interactable = StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count > 0;
    }
    public void OnDestroy()
    {
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
        }
    }

    public void HandleDuplicate()
    {
        PartDepot.Instance.HandleDuplicateSelectedParts();
    }

    /// <summary>
    /// Emptiness comes from selectedItems, but the lock check walks
    /// SelectionUtil.CurrentSelectionToParts; the first locked part disables the button and ends
    /// the scan.
    /// </summary>
    private void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        duplicateButton.interactable = selectedItems.Count > 0;

        if(selectedItems.Count > 0)
        {
            foreach (Part part in SelectionUtil.CurrentSelectionToParts())
            {
                if (part.Locked)
                {
                    duplicateButton.interactable = false;
                    return;
                }
            }
            duplicateButton.interactable = true;
        }
        else
        {
            duplicateButton.interactable = false;
        }
    }
}
