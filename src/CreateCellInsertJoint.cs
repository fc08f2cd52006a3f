/*
 * Drives an insert-joint button and creates the joint. The selection, reduced to its top-level
 * parts, must be non-empty, have no locked part and share one parent. SetView re-checks these
 * rules on every selection change and enables or disables the button. DoCreate repeats the same
 * checks, logging a warning instead of disabling. It then spawns a new articulation joint under
 * the shared parent and reparents the selected parts beneath it.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;

public class CreateCellInsertJoint : CreateCell
{
    [SerializeField] private JalveVioButton spawnButton;
    /// <summary>
    /// Subscribes here and unsubscribes in OnDestroy; SetView sets the initial button state before
    /// any selection change fires.
    /// </summary>
    private void Awake()
    {
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
        SetView();
    }

    private void OnDestroy()
    {
        // The manager can be null by the time this is destroyed, so it is checked before
        // unsubscribing.
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
        }
    }

    void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        SetView();
    }

    private void SetView()
    {
        // The selection is reduced by GetAllTopLevelPartsFromListOfParts before checking; an empty
        // result disables the button.
        List<Part> validParents = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());
        if(validParents.Count == 0)
        {
            SetDisabled();
            return;
        }

        // sharedParent takes the first part's parent, and every later part must match it.
        Part sharedParent = null;
        foreach (Part part in validParents)
        {
            if (part.Locked)
            {
                SetDisabled();
                return;
            }
            Part partParent = PartDepot.Instance.GetPartParent(part);
            // A null parent means top level. A top-level part next to a parented one is rejected
            // whichever comes first.
            if (part == validParents[0])
            {
                sharedParent = partParent;
            }
            else if (sharedParent != partParent)
            {
                SetDisabled();
                return;
            }
        }
        SetEnabled();
    }

    private void SetDisabled()
    {
        spawnButton.desiredInteractableState = false;
    }

    private void SetEnabled()
    {
        spawnButton.desiredInteractableState = true;
    }

    public override void DoCreate(bool draggedOut)
    {
        List<Part> validParents = PartDepot.Instance.GetAllTopLevelPartsFromListOfParts(SelectionUtil.CurrentSelectionToParts());
        if (validParents.Count == 0)
        {
            return;
        }

        // The SetView checks are repeated here, so an invalid selection logs a warning and spawns
        // nothing.
        List<Vector3> localPositions = new List<Vector3>();
        Part sharedParent = null;
        foreach (Part part in validParents)
        {
            if (part.Locked)
            {
                Debug.LogWarning("Invalid selection for joint insert");
                return;
            }
            Part partParent = PartDepot.Instance.GetPartParent(part);
            if (part == validParents[0])
            {
                sharedParent = partParent;
            }
            else if (sharedParent != partParent)
            {
                Debug.LogWarning("Invalid selection for joint insert");
                return;
            }
            localPositions.Add(part.HomeLocalPosition);
        }

        // The joint sits at the mean home local position: parts at (0,0,0) and (2,4,0) give
        // (1,2,0). The count is at least one here, because an empty selection returned earlier.
        Vector3 avgLocalPos = Vector3.zero;
        foreach (Vector3 localPos in localPositions)
        {
            avgLocalPos += localPos;
        }
        avgLocalPos /= localPositions.Count;

        Quaternion localRot;
        // A single part lends the joint its home local rotation; several parts give identity.
        if (validParents.Count == 1)
        {
            localRot = validParents[0].HomeLocalRotation;
        }
        else
        {
            localRot = Quaternion.identity;
        }

        PartSpawnArguments spawnArg = new PartSpawnArguments();
        spawnArg.isNew = true;
        spawnArg.part = new ArticulationJoint();
        spawnArg.localPos = avgLocalPos;
        spawnArg.localRot = localRot;
        spawnArg.parent = sharedParent;
        // The selected parts become the joint's children, and desiredIndex copies the first
        // selected part's sibling index in the view hierarchy.
        spawnArg.childrenToReparent = validParents;
        spawnArg.desiredIndex = validParents[0].partView.transform.GetSiblingIndex();
        PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments>() { spawnArg }, draggedOut, spawnArg.part, true);
    }
}
