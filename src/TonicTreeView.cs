using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A list of rows that can nest, be expanded, selected and reordered by dragging. Rows are made
/// by an ITreeViewViewProvider for each data item. When a SelectionSet is given, the tree's
/// selection and the set's follow each other. onSelectionChanged and onHierarchyChanged report
/// only what the user did in the tree; calls from code change the tree quietly, unless asked to
/// report a move.
/// </summary>
public class TonicTreeView : MonoBehaviour
{
    /// <summary>
    /// One item moved by a drag (or by a reported move): where it was and where it is now.
    /// </summary>
    public class TreeViewHierarchyChange
    {
        public TonicTreeViewItem item;
        public TonicTreeViewItem oldParent;
        public TonicTreeViewItem newParent;
        public int oldIndex;
        public int newIndex;
    }

    private enum DropZone { Before, Inside, After }

    [SerializeField]
    private RectTransform content;

    public event Action<List<TonicTreeViewItem>, List<TonicTreeViewItem>> onSelectionChanged;
    public event Action<List<TreeViewHierarchyChange>> onHierarchyChanged;
    public event Action onInvalidDragStarted;

    public List<TonicTreeViewItem> selectedItems { get; private set; } = new List<TonicTreeViewItem>();

    private ITreeViewViewProvider viewProvider;
    private SelectionSet selectionSet;
    private readonly List<TonicTreeViewItem> rootItems = new List<TonicTreeViewItem>();

    private bool canDrag = true;
    private bool blockMultiSelect = false;
    private bool locked = false;
    private bool pushingToSelectionSet = false;
    private TonicTreeViewItem rangeAnchor;

    private List<TonicTreeViewItem> draggedItems;
    private TonicTreeViewItem dropTarget;
    private DropZone dropZone;

    private Transform Content
    {
        get { return content != null ? content : transform; }
    }

    public void Configure(ITreeViewViewProvider viewProvider, SelectionSet selectionSet)
    {
        this.viewProvider = viewProvider;
        if (this.selectionSet != null)
        {
            this.selectionSet.onSelectionChanged -= HandleSelectionSetChanged;
        }
        this.selectionSet = selectionSet;
        if (selectionSet != null)
        {
            selectionSet.onSelectionChanged += HandleSelectionSetChanged;
        }
    }

    private void OnDestroy()
    {
        if (selectionSet != null)
        {
            selectionSet.onSelectionChanged -= HandleSelectionSetChanged;
        }
    }

    public void SetCanDrag(bool canDrag)
    {
        this.canDrag = canDrag;
    }

    public void SetBlockMultiSelect(bool block)
    {
        blockMultiSelect = block;
    }

    /// <summary>
    /// A locked tree ignores clicks and drags.
    /// </summary>
    public void SetLocked(bool locked)
    {
        this.locked = locked;
        if (locked)
        {
            draggedItems = null;
        }
    }

    #region Items
    /// <summary>
    /// Adds a row for the data under the item matching parentData (top level when there is none),
    /// at index among its siblings, or last when index is out of range. Data already in the tree
    /// is not added twice.
    /// </summary>
    public TonicTreeViewItem AddItem(ITreeViewItemData data, ITreeViewItemData parentData = null, int index = -1)
    {
        TonicTreeViewItem existing = GetItem(data);
        if (existing != null)
        {
            return existing;
        }

        TonicTreeViewItem parent = parentData != null ? GetItem(parentData) : null;
        TonicTreeViewItem item = new TonicTreeViewItem(this, data);
        Insert(item, parent, index);

        if (viewProvider != null)
        {
            TonicTreeViewItemView view = viewProvider.CreateViewForItem(data);
            if (view != null)
            {
                view.transform.SetParent(Content, false);
                item.view = view;
                view.Configure(item);
            }
        }

        ISelectable selectable = data.GetSelectable();
        if (selectionSet != null && selectable != null && selectionSet.itemIsSelected(selectable))
        {
            selectedItems.Add(item);
        }
        Refresh();
        return item;
    }

    public TonicTreeViewItem GetItem(ITreeViewItemData data)
    {
        if (data == null)
        {
            return null;
        }
        foreach (TonicTreeViewItem item in GetAllItemsInOrderedList())
        {
            if (data.IsEquivilent(item.data))
            {
                return item;
            }
        }
        return null;
    }

    public TonicTreeViewItem GetItemParent(TonicTreeViewItem item)
    {
        return item?.parent;
    }

    public int GetItemSiblingIndex(TonicTreeViewItem item)
    {
        return item == null ? -1 : Siblings(item.parent).IndexOf(item);
    }

    /// <summary>
    /// Every item, parents before their children, in the order the rows are shown.
    /// </summary>
    public List<TonicTreeViewItem> GetAllItemsInOrderedList()
    {
        List<TonicTreeViewItem> list = new List<TonicTreeViewItem>();
        foreach (TonicTreeViewItem item in rootItems)
        {
            AddWithChildren(item, list);
        }
        return list;
    }

    private static void AddWithChildren(TonicTreeViewItem item, List<TonicTreeViewItem> list)
    {
        list.Add(item);
        foreach (TonicTreeViewItem child in item.children)
        {
            AddWithChildren(child, list);
        }
    }

    public void RemoveItems(List<ITreeViewItemData> datas)
    {
        RemoveItems(datas.Select(GetItem).ToList());
    }

    /// <summary>
    /// Removes the items with all their children and destroys their rows. The shared selection
    /// set is left as it is, so rows added again for the same items show as selected.
    /// </summary>
    public void RemoveItems(List<TonicTreeViewItem> items)
    {
        foreach (TonicTreeViewItem item in items)
        {
            if (item == null || !Siblings(item.parent).Contains(item))
            {
                continue;
            }
            Siblings(item.parent).Remove(item);
            List<TonicTreeViewItem> removed = new List<TonicTreeViewItem>();
            AddWithChildren(item, removed);
            foreach (TonicTreeViewItem gone in removed)
            {
                selectedItems.Remove(gone);
                if (rangeAnchor == gone)
                {
                    rangeAnchor = null;
                }
                if (gone.view != null)
                {
                    gone.view.HandleDestroy();
                    Destroy(gone.view.gameObject);
                    gone.view = null;
                }
            }
        }
        Refresh();
    }

    public void ClearAllItems()
    {
        RemoveItems(new List<TonicTreeViewItem>(rootItems));
    }

    /// <summary>
    /// Moves the item, with its children, to the end of newParent's children (top level when
    /// null).
    /// </summary>
    public void ReparentItem(TonicTreeViewItem item, TonicTreeViewItem newParent, bool reportChange = false)
    {
        if (item == null || newParent == item || (newParent != null && newParent.IsDescendantOf(item)))
        {
            return;
        }
        MoveItems(new List<TonicTreeViewItem> { item }, newParent, Siblings(newParent).Count, reportChange);
    }

    /// <summary>
    /// Moves the item among its siblings to newIndex.
    /// </summary>
    public void ChangeItemIndex(TonicTreeViewItem item, int newIndex, bool reportChange = false)
    {
        if (item == null)
        {
            return;
        }
        List<TonicTreeViewItem> siblings = Siblings(item.parent);
        int oldIndex = siblings.IndexOf(item);
        // MoveItems takes the index before the item is taken out, so a move down counts the item
        // itself.
        MoveItems(new List<TonicTreeViewItem> { item }, item.parent, newIndex > oldIndex ? newIndex + 1 : newIndex, reportChange);
    }

    /// <summary>
    /// Expands the items and the parents above them, so their children show.
    /// </summary>
    public void ExpandItems(List<TonicTreeViewItem> items)
    {
        foreach (TonicTreeViewItem item in items)
        {
            for (TonicTreeViewItem p = item; p != null; p = p.parent)
            {
                p.expanded = true;
            }
        }
        Refresh();
    }

    public void SetItemExpanded(TonicTreeViewItem item, bool expanded)
    {
        if (item == null)
        {
            return;
        }
        item.expanded = expanded;
        Refresh();
    }

    private List<TonicTreeViewItem> Siblings(TonicTreeViewItem parent)
    {
        return parent == null ? rootItems : parent.children;
    }

    private void Insert(TonicTreeViewItem item, TonicTreeViewItem parent, int index)
    {
        List<TonicTreeViewItem> siblings = Siblings(parent);
        if (index < 0 || index > siblings.Count)
        {
            index = siblings.Count;
        }
        siblings.Insert(index, item);
        item.parent = parent;
    }

    /// <summary>
    /// Moves the items, in tree order, to newParent starting at index (an index counted before the
    /// items are taken out), and returns what moved.
    /// </summary>
    private List<TreeViewHierarchyChange> MoveItems(List<TonicTreeViewItem> items, TonicTreeViewItem newParent, int index, bool reportChange)
    {
        List<TonicTreeViewItem> newSiblings = Siblings(newParent);
        List<TreeViewHierarchyChange> changes = new List<TreeViewHierarchyChange>();
        foreach (TonicTreeViewItem item in items)
        {
            List<TonicTreeViewItem> oldSiblings = Siblings(item.parent);
            int oldIndex = oldSiblings.IndexOf(item);
            TonicTreeViewItem oldParent = item.parent;
            oldSiblings.RemoveAt(oldIndex);
            if (oldSiblings == newSiblings && oldIndex < index)
            {
                index--;
            }
            index = Mathf.Clamp(index, 0, newSiblings.Count);
            newSiblings.Insert(index, item);
            item.parent = newParent;

            if (oldParent != newParent || oldIndex != index)
            {
                changes.Add(new TreeViewHierarchyChange { item = item, oldParent = oldParent, newParent = newParent, oldIndex = oldIndex, newIndex = index });
            }
            index++;
        }
        Refresh();
        if (reportChange && changes.Count > 0)
        {
            onHierarchyChanged?.Invoke(changes);
        }
        return changes;
    }

    /// <summary>
    /// Puts the rows in tree order under the content, shows only those whose parents are all
    /// expanded, and updates indents, expand buttons and selection marks.
    /// </summary>
    private void Refresh()
    {
        foreach (TonicTreeViewItem item in GetAllItemsInOrderedList())
        {
            if (item.view == null)
            {
                continue;
            }
            item.view.transform.SetAsLastSibling();
            bool shown = true;
            for (TonicTreeViewItem p = item.parent; p != null; p = p.parent)
            {
                shown &= p.expanded;
            }
            item.view.SetShownByTree(shown);
            item.view.HandleHierarchyRefreshed();
            item.view.SetSelected(selectedItems.Contains(item));
        }
    }
    #endregion Items

    #region Selection
    /// <summary>
    /// Selects exactly these items, without raising onSelectionChanged.
    /// </summary>
    public void SetSelection(List<TonicTreeViewItem> items)
    {
        ChangeSelection(Clean(items), null, false);
    }

    public void AddSelection(List<TonicTreeViewItem> items)
    {
        List<TonicTreeViewItem> added = Clean(items).Where(i => !selectedItems.Contains(i)).ToList();
        List<TonicTreeViewItem> target = new List<TonicTreeViewItem>(selectedItems);
        target.AddRange(added);
        ChangeSelection(target, added, false);
    }

    public void RemoveSelection(List<TonicTreeViewItem> items)
    {
        List<TonicTreeViewItem> removed = Clean(items);
        ChangeSelection(selectedItems.Where(i => !removed.Contains(i)).ToList(), new List<TonicTreeViewItem>(), false);
    }

    /// <summary>
    /// A click selects the row; with Ctrl/Cmd it toggles the row, with Shift it selects the shown
    /// rows from the last clicked one. Multi-select can be blocked.
    /// </summary>
    public void HandleItemClicked(TonicTreeViewItem item)
    {
        if (locked || item == null)
        {
            return;
        }

        bool toggle = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
        bool range = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        List<TonicTreeViewItem> target;

        if (blockMultiSelect || (!toggle && !range))
        {
            target = new List<TonicTreeViewItem> { item };
            rangeAnchor = item;
        }
        else if (range && rangeAnchor != null)
        {
            List<TonicTreeViewItem> shown = GetAllItemsInOrderedList().Where(i => i.view == null || i.view.gameObject.activeSelf).ToList();
            int a = shown.IndexOf(rangeAnchor);
            int b = shown.IndexOf(item);
            if (a < 0 || b < 0)
            {
                target = new List<TonicTreeViewItem> { item };
            }
            else
            {
                target = shown.GetRange(Mathf.Min(a, b), Mathf.Abs(a - b) + 1);
            }
        }
        else
        {
            target = new List<TonicTreeViewItem>(selectedItems);
            if (!target.Remove(item))
            {
                target.Add(item);
            }
            rangeAnchor = item;
        }

        ChangeSelection(target, null, true);
    }

    /// <summary>
    /// added null means the set is replaced by target; otherwise only the added items and those
    /// dropped from the current selection are changed in the set. The tree then takes its
    /// selection back from the set, which keeps it unchanged while the set runs an indication.
    /// </summary>
    private void ChangeSelection(List<TonicTreeViewItem> target, List<TonicTreeViewItem> added, bool userAction)
    {
        List<TonicTreeViewItem> old = new List<TonicTreeViewItem>(selectedItems);

        if (selectionSet != null)
        {
            pushingToSelectionSet = true;
            if (added == null)
            {
                selectionSet.SetSelection(Selectables(target));
            }
            else
            {
                selectionSet.RemoveFromSelection(Selectables(selectedItems.Where(i => !target.Contains(i))));
                selectionSet.AddToSelection(Selectables(added));
            }
            pushingToSelectionSet = false;
            selectedItems = GetAllItemsInOrderedList().Where(i => IsSelectedInSet(i) || (i.data.GetSelectable() == null && target.Contains(i))).ToList();
        }
        else
        {
            selectedItems = target;
        }

        Refresh();
        if (userAction && !(old.Count == selectedItems.Count && old.All(selectedItems.Contains)))
        {
            onSelectionChanged?.Invoke(new List<TonicTreeViewItem>(selectedItems), old);
        }
    }

    private void HandleSelectionSetChanged(List<ISelectable> selected, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        if (pushingToSelectionSet)
        {
            return;
        }
        selectedItems = GetAllItemsInOrderedList().Where(i => IsSelectedInSet(i) || (i.data.GetSelectable() == null && selectedItems.Contains(i))).ToList();
        Refresh();
    }

    private bool IsSelectedInSet(TonicTreeViewItem item)
    {
        ISelectable selectable = item.data.GetSelectable();
        return selectable != null && selectionSet.itemIsSelected(selectable);
    }

    private static List<ISelectable> Selectables(IEnumerable<TonicTreeViewItem> items)
    {
        return items.Select(i => i.data.GetSelectable()).Where(s => s != null).ToList();
    }

    private List<TonicTreeViewItem> Clean(List<TonicTreeViewItem> items)
    {
        List<TonicTreeViewItem> all = GetAllItemsInOrderedList();
        return items.Where(i => i != null && all.Contains(i)).Distinct().ToList();
    }
    #endregion Selection

    #region Dragging
    /// <summary>
    /// Starts dragging the selection (or the row alone when it is not selected). When a dragged
    /// item may not move, onInvalidDragStarted is raised instead.
    /// </summary>
    public void HandleDragBegin(TonicTreeViewItem item)
    {
        draggedItems = null;
        if (locked || !canDrag || item == null)
        {
            return;
        }

        List<TonicTreeViewItem> items = selectedItems.Contains(item) && !blockMultiSelect ? new List<TonicTreeViewItem>(selectedItems) : new List<TonicTreeViewItem> { item };
        // Children move with their parent, so only the topmost dragged items are moved.
        items = GetAllItemsInOrderedList().Where(i => items.Contains(i) && !items.Any(i.IsDescendantOf)).ToList();

        if (items.Any(i => !i.data.CanReorder()))
        {
            onInvalidDragStarted?.Invoke();
            return;
        }
        draggedItems = items;
        dropTarget = null;
    }

    /// <summary>
    /// Finds the row under the pointer: its top quarter drops before it, its bottom quarter after
    /// it, and the middle inside it when it can be a parent.
    /// </summary>
    public void HandleDrag(PointerEventData eventData)
    {
        if (draggedItems == null)
        {
            return;
        }
        dropTarget = null;
        GameObject hovered = eventData.pointerCurrentRaycast.gameObject != null ? eventData.pointerCurrentRaycast.gameObject : eventData.pointerEnter;
        TonicTreeViewItemView view = hovered != null ? hovered.GetComponentInParent<TonicTreeViewItemView>() : null;
        if (view == null || view.item == null || view.item.treeView != this)
        {
            return;
        }

        TonicTreeViewItem target = view.item;
        if (draggedItems.Contains(target) || draggedItems.Any(target.IsDescendantOf))
        {
            return;
        }

        RectTransform rect = view.transform as RectTransform;
        float part = 0.5f;
        if (rect != null && rect.rect.height > 0f && RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, null, out Vector2 local))
        {
            part = Mathf.InverseLerp(rect.rect.yMax, rect.rect.yMin, local.y);
        }

        if (target.data.CanBeParent())
        {
            dropZone = part < 0.25f ? DropZone.Before : part > 0.75f ? DropZone.After : DropZone.Inside;
        }
        else
        {
            dropZone = part < 0.5f ? DropZone.Before : DropZone.After;
        }
        dropTarget = target;
    }

    /// <summary>
    /// Moves the dragged items to the drop place and reports the moves.
    /// </summary>
    public void HandleDragEnd(PointerEventData eventData)
    {
        HandleDrag(eventData);
        List<TonicTreeViewItem> items = draggedItems;
        TonicTreeViewItem target = dropTarget;
        draggedItems = null;
        dropTarget = null;
        if (items == null || target == null)
        {
            return;
        }

        if (dropZone == DropZone.Inside)
        {
            target.expanded = true;
            MoveItems(items, target, target.children.Count, true);
        }
        else
        {
            int index = Siblings(target.parent).IndexOf(target) + (dropZone == DropZone.After ? 1 : 0);
            MoveItems(items, target.parent, index, true);
        }
    }
    #endregion Dragging
}
