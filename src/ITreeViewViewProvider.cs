/// <summary>
/// Makes the row view for a data item; a TonicTreeView asks it for every item it adds.
/// </summary>
public interface ITreeViewViewProvider
{
    TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item);
}
