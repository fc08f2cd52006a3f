using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// One ordered selection with the views registered for its items. Views are told when their item
/// is selected or unselected, and listeners get the full, newly selected and unselected lists.
/// While an indication runs, selecting a valid item picks it for the indication callback instead
/// of changing the selection.
/// </summary>
public class SelectionSet
{
    private List<ISelectable> currentSelection = new List<ISelectable>();
    public HashSet<ISelectable> currentSelectionHash { get; private set; } = new HashSet<ISelectable>();
    private Dictionary<ISelectable, List<ISelectableView>> views = new Dictionary<ISelectable, List<ISelectableView>>();

    public Action<List<ISelectable>, List<ISelectable>, List<ISelectable>> onSelectionChanged;
    public Action<ISelectable> onSingleItemSelectionChanged;

    private HashSet<ISelectable> indicationTargets;
    private Action<ISelectable> onIndicated;
    private bool indicationHighlight;

    public List<ISelectable> CurrentSelection
    {
        get => currentSelection;
    }

    public bool IndicationInProgress
    {
        get => indicationTargets != null;
    }

    #region Selection
    public void SetSelection(ISelectable selectable)
    {
        SetSelection(new List<ISelectable>() { selectable });
    }

    public void SetSelection(IEnumerable<ISelectable> selectables)
    {
        List<ISelectable> target = Distinct(selectables);
        if (TryIndicate(target))
        {
            return;
        }

        List<ISelectable> unselected = currentSelection.Where(s => !target.Contains(s)).ToList();
        List<ISelectable> newlySelected = target.Where(s => !currentSelectionHash.Contains(s)).ToList();
        ApplyChange(target, newlySelected, unselected);
    }

    public void AddToSelection(ISelectable selectable)
    {
        AddToSelection(new List<ISelectable>() { selectable });
    }

    public void AddToSelection(IEnumerable<ISelectable> selectables)
    {
        List<ISelectable> toAdd = Distinct(selectables);
        if (TryIndicate(toAdd))
        {
            return;
        }

        List<ISelectable> newlySelected = toAdd.Where(s => !currentSelectionHash.Contains(s)).ToList();
        List<ISelectable> target = new List<ISelectable>(currentSelection);
        target.AddRange(newlySelected);
        ApplyChange(target, newlySelected, new List<ISelectable>());
    }

    public void RemoveFromSelection(ISelectable selectable)
    {
        RemoveFromSelection(new List<ISelectable>() { selectable });
    }

    public void RemoveFromSelection(IEnumerable<ISelectable> selectables)
    {
        HashSet<ISelectable> toRemove = new HashSet<ISelectable>(selectables.Where(s => s != null));
        List<ISelectable> unselected = currentSelection.Where(s => toRemove.Contains(s)).ToList();
        List<ISelectable> target = currentSelection.Where(s => !toRemove.Contains(s)).ToList();
        ApplyChange(target, new List<ISelectable>(), unselected);
    }

    public void ClearSelection()
    {
        ApplyChange(new List<ISelectable>(), new List<ISelectable>(), new List<ISelectable>(currentSelection));
    }

    public bool itemIsSelected(ISelectable selectable)
    {
        return selectable != null && currentSelectionHash.Contains(selectable);
    }

    /// <summary>
    /// True when the item is selected or has a view registered with this set.
    /// </summary>
    public bool ContainsSelectable(ISelectable selectable)
    {
        return selectable != null && (currentSelectionHash.Contains(selectable) || views.ContainsKey(selectable));
    }

    /// <summary>
    /// Null unless exactly one item is selected.
    /// </summary>
    public ISelectable GetSingleSelectedItemIfOnlySelected()
    {
        return currentSelection.Count == 1 ? currentSelection[0] : null;
    }

    /// <summary>
    /// The items with a registered view that are not selected.
    /// </summary>
    public List<ISelectable> GetUnselectedSelectables()
    {
        return views.Keys.Where(s => !currentSelectionHash.Contains(s)).ToList();
    }

    private void ApplyChange(List<ISelectable> target, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        if (newlySelected.Count == 0 && unselected.Count == 0 && target.SequenceEqual(currentSelection))
        {
            return;
        }

        ISelectable singleBefore = GetSingleSelectedItemIfOnlySelected();
        currentSelection = target;
        currentSelectionHash = new HashSet<ISelectable>(target);

        foreach (ISelectable selectable in unselected)
        {
            foreach (ISelectableView view in GetViews(selectable))
            {
                view.SetViewUnselected();
            }
        }
        foreach (ISelectable selectable in newlySelected)
        {
            foreach (ISelectableView view in GetViews(selectable))
            {
                view.SetViewSelected();
            }
        }

        onSelectionChanged?.Invoke(new List<ISelectable>(currentSelection), newlySelected, unselected);

        ISelectable singleAfter = GetSingleSelectedItemIfOnlySelected();
        if (singleAfter != singleBefore)
        {
            onSingleItemSelectionChanged?.Invoke(singleAfter);
        }
    }

    private static List<ISelectable> Distinct(IEnumerable<ISelectable> selectables)
    {
        List<ISelectable> result = new List<ISelectable>();
        HashSet<ISelectable> seen = new HashSet<ISelectable>();
        foreach (ISelectable selectable in selectables)
        {
            if (selectable != null && seen.Add(selectable))
            {
                result.Add(selectable);
            }
        }
        return result;
    }
    #endregion Selection

    #region Views
    public void RegisterSelectableView(ISelectable selectable, ISelectableView view)
    {
        if (selectable == null || view == null)
        {
            return;
        }

        if (!views.TryGetValue(selectable, out List<ISelectableView> list))
        {
            list = new List<ISelectableView>();
            views[selectable] = list;
        }
        if (!list.Contains(view))
        {
            list.Add(view);
        }

        // A new view starts unselected; it only needs telling when its item is already selected.
        if (currentSelectionHash.Contains(selectable))
        {
            view.SetViewSelected();
        }
    }

    public void DeregisterSelectableView(ISelectable selectable, ISelectableView view)
    {
        if (selectable == null || !views.TryGetValue(selectable, out List<ISelectableView> list))
        {
            return;
        }

        list.Remove(view);
        if (list.Count == 0)
        {
            views.Remove(selectable);
        }
    }

    /// <summary>
    /// Forgets the items entirely: they leave the selection and lose their views.
    /// </summary>
    public void DeregisterSelectables(IEnumerable<ISelectable> selectables)
    {
        List<ISelectable> list = selectables.ToList();
        RemoveFromSelection(list);
        foreach (ISelectable selectable in list)
        {
            if (selectable != null)
            {
                views.Remove(selectable);
            }
        }
    }

    private List<ISelectableView> GetViews(ISelectable selectable)
    {
        if (views.TryGetValue(selectable, out List<ISelectableView> list))
        {
            return new List<ISelectableView>(list);
        }
        return new List<ISelectableView>();
    }
    #endregion Views

    #region Indication
    /// <summary>
    /// Asks the user to pick one of the valid items: valid views pulse (when highlight is set),
    /// the others are shown as not pickable, until an item is selected or the indication is
    /// cancelled.
    /// </summary>
    public void BeginIndication(IEnumerable<ISelectable> validSelectables, Action<ISelectable> onIndicated, bool highlight = true)
    {
        CancelIndication();

        indicationTargets = new HashSet<ISelectable>(validSelectables.Where(s => s != null));
        this.onIndicated = onIndicated;
        indicationHighlight = highlight;

        foreach (KeyValuePair<ISelectable, List<ISelectableView>> pair in views)
        {
            foreach (ISelectableView view in pair.Value)
            {
                if (view is IIndicatableView indicatable)
                {
                    if (!indicationTargets.Contains(pair.Key))
                    {
                        indicatable.SetInvalidIndicatable();
                    }
                    else if (highlight)
                    {
                        indicatable.SetValidIndicatable();
                    }
                }
            }
        }

        EventsManager.Instance.SendEvent(new UIEvent_BeginIndication());
    }

    /// <summary>
    /// Ends a running indication without a pick; with sendEvent the end is announced and the
    /// callback gets null.
    /// </summary>
    public void CancelIndication(bool sendEvent = false)
    {
        if (!IndicationInProgress)
        {
            return;
        }

        Action<ISelectable> callback = EndIndication(null);
        if (sendEvent)
        {
            EventsManager.Instance.SendEvent(new UIEvent_EndIndication());
            callback?.Invoke(null);
        }
    }

    /// <summary>
    /// During an indication a selection of a valid item completes it; any other selection is
    /// ignored. Returns whether the selection request was used up by the indication.
    /// </summary>
    private bool TryIndicate(List<ISelectable> requested)
    {
        if (!IndicationInProgress)
        {
            return false;
        }

        ISelectable picked = requested.FirstOrDefault(s => indicationTargets.Contains(s));
        if (picked != null)
        {
            Action<ISelectable> callback = EndIndication(picked);
            EventsManager.Instance.SendEvent(new UIEvent_EndIndication());
            callback?.Invoke(picked);
        }
        return true;
    }

    private Action<ISelectable> EndIndication(ISelectable picked)
    {
        Action<ISelectable> callback = onIndicated;
        HashSet<ISelectable> targets = indicationTargets;
        indicationTargets = null;
        onIndicated = null;

        foreach (KeyValuePair<ISelectable, List<ISelectableView>> pair in views.ToList())
        {
            foreach (ISelectableView view in pair.Value.ToList())
            {
                // Only the views the indication marked are cleared: valid ones are marked only
                // when highlighted.
                if (view is IIndicatableView indicatable && (indicationHighlight || !targets.Contains(pair.Key)))
                {
                    indicatable.ClearIndicatable(pair.Key == picked);
                }
            }
        }
        return callback;
    }
    #endregion Indication
}
