using UnityEngine;

/// <summary>
/// A tree row that can show or hide its children: its expand button shows only when it has
/// children, and its arrow turns down while expanded.
/// </summary>
public class TonicTreeViewExpandableItemView : TonicTreeViewItemView
{
    public GameObject expandButton;
    public RectTransform expandArrow;

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        UpdateExpandState();
    }

    public void ToggleExpanded()
    {
        if (item != null)
        {
            item.treeView.SetItemExpanded(item, !item.expanded);
        }
    }

    public override void HandleHierarchyRefreshed()
    {
        base.HandleHierarchyRefreshed();
        UpdateExpandState();
    }

    public virtual void UpdateExpandState()
    {
        if (item == null)
        {
            return;
        }
        if (expandButton != null)
        {
            expandButton.SetActive(item.children.Count > 0);
        }
        if (expandArrow != null)
        {
            expandArrow.localRotation = Quaternion.Euler(0f, 0f, item.expanded ? -90f : 0f);
        }
    }
}
