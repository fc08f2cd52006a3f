using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of a row in a TonicTreeView. It shows its selection and depth, can be hidden apart from
/// the tree's own expand state, and hands clicks and drags to its tree.
/// </summary>
public class TonicTreeViewItemView : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public GameObject selectedHighlight;
    public RectTransform indentTarget;
    public float indentWidth = 16f;
    public CanvasGroup selectableCanvasGroup;

    public TonicTreeViewItem item { get; private set; }
    public bool IsHidden { get; private set; }
    public bool IsSelected { get; private set; }
    public bool Selectable { get; private set; } = true;

    private bool shownByTree = true;

    public virtual void Configure(TonicTreeViewItem item)
    {
        this.item = item;
        SetSelected(false);
        UpdateIndent();
    }

    /// <summary>
    /// Called by the tree just before it destroys this row.
    /// </summary>
    public virtual void HandleDestroy()
    {
        item = null;
    }

    public void Hide()
    {
        IsHidden = true;
        ApplyActive();
    }

    public void Show()
    {
        IsHidden = false;
        ApplyActive();
    }

    /// <summary>
    /// The tree's part of the visibility: false while a parent above the row is collapsed.
    /// </summary>
    public void SetShownByTree(bool shown)
    {
        shownByTree = shown;
        ApplyActive();
    }

    private void ApplyActive()
    {
        bool active = shownByTree && !IsHidden;
        if (gameObject.activeSelf != active)
        {
            gameObject.SetActive(active);
        }
    }

    public virtual void SetSelected(bool selected)
    {
        IsSelected = selected;
        if (selectedHighlight != null)
        {
            selectedHighlight.SetActive(selected);
        }
    }

    /// <summary>
    /// A row that is not selectable ignores clicks, for example while an indication asks for
    /// other items.
    /// </summary>
    public void SetSelectable(bool selectable)
    {
        Selectable = selectable;
        UpdateViewSelectable(selectable);
    }

    protected virtual void UpdateViewSelectable(bool selectable)
    {
        if (selectableCanvasGroup != null)
        {
            selectableCanvasGroup.alpha = selectable ? 1f : 0.3f;
        }
    }

    public virtual void UpdateIndent()
    {
        if (indentTarget != null && item != null)
        {
            indentTarget.anchoredPosition = new Vector2(item.Depth * indentWidth, indentTarget.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Called by the tree after items were added, removed or moved.
    /// </summary>
    public virtual void HandleHierarchyRefreshed()
    {
        UpdateIndent();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (item != null && Selectable)
        {
            item.treeView.HandleItemClicked(item);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (item != null)
        {
            item.treeView.HandleDragBegin(item);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (item != null)
        {
            item.treeView.HandleDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (item != null)
        {
            item.treeView.HandleDragEnd(eventData);
        }
    }
}
