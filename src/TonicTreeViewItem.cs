using System.Collections.Generic;

/// <summary>
/// One node of a TonicTreeView: its data, its row view, its parent and ordered children, and
/// whether its children are shown.
/// </summary>
public class TonicTreeViewItem
{
    public TonicTreeView treeView { get; private set; }
    public ITreeViewItemData data { get; private set; }
    public TonicTreeViewItemView view { get; internal set; }
    public TonicTreeViewItem parent { get; internal set; }
    public List<TonicTreeViewItem> children { get; } = new List<TonicTreeViewItem>();
    public bool expanded { get; internal set; }

    public TonicTreeViewItem(TonicTreeView treeView, ITreeViewItemData data)
    {
        this.treeView = treeView;
        this.data = data;
    }

    /// <summary>
    /// 0 for a top-level item, one more for each parent above it.
    /// </summary>
    public int Depth
    {
        get { return parent == null ? 0 : parent.Depth + 1; }
    }

    public bool IsDescendantOf(TonicTreeViewItem other)
    {
        for (TonicTreeViewItem p = parent; p != null; p = p.parent)
        {
            if (p == other)
            {
                return true;
            }
        }
        return false;
    }
}
