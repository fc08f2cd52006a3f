/// <summary>
/// What a TonicTreeView holds for one row: the item it stands for, whether rows may be dropped
/// inside it or moved, and how to find it again from a freshly made data object.
/// </summary>
public interface ITreeViewItemData
{
    bool CanBeParent();
    bool IsEquivilent(ITreeViewItemData searchedForData);
    ISelectable GetSelectable();
    bool CanReorder();
    string GetName();
}
