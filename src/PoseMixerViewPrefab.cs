/*
 * Builds the canvas content of a pose mixer: one PoseMixerViewSubcell per target pose, stored in
 * subcells and ordered like poseMixer.targetPoses. Add, remove and reorder events for this mixer
 * all call UpdateCells, which reconciles the cells and then has the part view resize its collider
 * from the canvas rect. Subcells are registered as selectable only while this mixer is the single
 * selected part, and the clear-click graphics are enabled for the same span.
 */
using DG.Tweening;
using RTG;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.UI;

public class PoseMixerViewPrefab : MonoBehaviour, IEventResponder
{
    public TransitionableObject selectionTween;

    [SerializeField]
    private Canvas canvas;
    [SerializeField]
    private GameObject cellTemplate;
    [SerializeField]
    private GameObject emptyWarning;
    [SerializeField]
    private GraphicRaycaster raycaster;
    [SerializeField]
    private List<Graphic> clearClickables;

    [SerializeField]
    public List<ColorModifier> colorizable;

    [SerializeField]
    private Transform cellParent;

    /// <summary>
    /// Keyed by target pose, so a pose listed twice in the mixer still gets only one cell.
    /// </summary>
    private Dictionary<TargetPose, PoseMixerViewSubcell> subcells;
    private PoseMixer poseMixer;

    internal void Configure(PoseMixer poseMixer)
    {
        this.poseMixer = poseMixer;
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide(false);

        EventsManager.Instance.RegisterResponder(this, true);

        // subcells must exist before UpdateCells runs, because UpdateCells reads it.
        subcells = new Dictionary<TargetPose, PoseMixerViewSubcell>();
        UpdateCells();

        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnPartSelection;
    }

    public void OnDestroy()
    {
        // Each singleton is null-checked because it may already be destroyed during teardown.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnPartSelection;
        }
    }

    /// <summary>
    /// Reconciles in three steps: cells whose pose left the mixer are destroyed, missing poses get
    /// a new cell using the current shouldRegister, and existing cells are moved to their list
    /// index. Example: poses [A, B] becoming [B, C] destroys A's cell, moves B's cell to index 0
    /// and adds C at index 1.
    /// </summary>
    public void UpdateCells()
    {
        // The template is active only while cloning, so the clones start active; it is hidden
        // again at the end.
        cellTemplate.SetActive(true);
        cellParent.gameObject.SetActive(poseMixer.targetPoses.Count > 0);

        // Removals are gathered first because subcells cannot change while its keys are
        // enumerated.
        List<TargetPose> cellPosesToRemove = new List<TargetPose>();
        foreach (var current in subcells.Keys)
        {
            if (!poseMixer.targetPoses.Contains(current))
            {
                cellPosesToRemove.Add(current);
            }
        }
        foreach (var toRemove in cellPosesToRemove)
        {
            Destroy(subcells[toRemove].gameObject);
            subcells.Remove(toRemove);
        }

        for (int i = 0; i < poseMixer.targetPoses.Count; i++)
        {
            var th = poseMixer.targetPoses[i];
            if (!subcells.ContainsKey(th))
            {
                var newCell = Instantiate(cellTemplate, cellParent).GetComponent<PoseMixerViewSubcell>();
                newCell.Configure(poseMixer, th, shouldRegister);
                newCell.transform.SetSiblingIndex(poseMixer.targetPoses.IndexOf(th));
                subcells.Add(th, newCell);
            }
            else
            {
                if (subcells[th].transform.GetSiblingIndex() != i)
                {
                    subcells[th].transform.SetSiblingIndex(i);
                }
            }
        }

        cellTemplate.SetActive(false);
        // The warning shows exactly when no cells remain. The collider is resized after this,
        // since the cell count changes the canvas size.
        emptyWarning.SetActive(subcells.Count == 0);

        (poseMixer.partView as PoseMixerView).UpdateColliderSize();
    }

    public void UpdateView(DimensionalMovementDriverTarget target)
    {
        foreach (var key in subcells.Keys)
        {
            subcells[key].UpdateView(target);
        }
    }

    public void Update()
    {
        raycaster.enabled = !RTGizmosEngine.Get.IsAnyGizmoHovered;
    }

    public void SetSelected()
    {
        selectionTween.Show();
    }

    public void SetUnselected()
    {
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide();
    }

    public Vector2 GetColliderSize()
    {
        // Forces a layout pass so the rect already reflects cells added or removed this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(canvas.transform as RectTransform);
        return (canvas.transform as RectTransform).rect.size;
    }

    #region events

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_PoseMixerTargetPoseAdded poseMixerTargetPoseAdded)
        {
            if (poseMixerTargetPoseAdded.poseMixer != poseMixer)
                return;

            UpdateCells();
        }
        else if (baseEvent is UIEvent_PoseMixerTargetPoseRemoved poseMixerTargetPoseRemoved)
        {
            if (poseMixerTargetPoseRemoved.poseMixer != poseMixer)
                return;

            UpdateCells();
        }
        else if (baseEvent is UIEvent_PoseMixerTargetPoseIndexChanged poseMixerTargetPoseIndexChanged)
        {
            if (poseMixerTargetPoseIndexChanged.poseMixer != poseMixer)
                return;

            UpdateCells();
        }
    }

    #endregion

    /// <summary>
    /// When this mixer becomes the single selection, its subcells are registered and the clear area
    /// becomes clickable. When something else is selected afterwards, this mixer's poses leave the
    /// blend-target selection and the views are deregistered. wasSingleSelected keeps that teardown
    /// from running on unrelated selection changes.
    /// </summary>
    private void OnPartSelection(ISelectable selectedItem)
    {
        if (selectedItem == poseMixer)
        {
            RegisterAllPoseTargetViews();
            wasSingleSelected = true;
            MakeClearClickable(true);
        }
        else
        {
            if (wasSingleSelected)
            {
                foreach (var pose in poseMixer.targetPoses)
                {
                    if (StudioSelectionManager.Instance.BlendTargetSelectionSet.ContainsSelectable(pose))
                    {
                        StudioSelectionManager.Instance.BlendTargetSelectionSet.RemoveFromSelection(pose);
                    }
                }

                DeregisterAllPoseTargetViews();
                wasSingleSelected = false;
                MakeClearClickable(false);
            }
        }
    }

    private bool wasSingleSelected = false;

    /// <summary>
    /// Passed to cells created later so they match the current registration state.
    /// </summary>
    private bool shouldRegister = false;

    private void RegisterAllPoseTargetViews()
    {
        foreach (var subcell in subcells.Keys)
        {
            subcells[subcell].RegisterSelectableView();
        }
        shouldRegister = true;
    }

    private void DeregisterAllPoseTargetViews()
    {
        foreach (var subcell in subcells.Keys)
        {
            subcells[subcell].DeregisterSelectableView();
        }
        shouldRegister = false;
    }

    public void MakeClearClickable(bool clickable)
    {
        foreach (var clearClickable in clearClickables)
        {
            clearClickable.raycastTarget = clickable;
        }
    }

    /// <summary>
    /// A click on the clear area empties the blend-target selection.
    /// </summary>
    public void HandleClearClick()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.ClearSelection();
    }
}
