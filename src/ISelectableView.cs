using UnityEngine;

/// <summary>
/// A view that shows one selectable and is told by its SelectionSet when that item is selected.
/// </summary>
public interface ISelectableView
{
    GameObject GetGameObject();
    ISelectable GetSelectable();
    void SetViewSelected();
    void SetViewUnselected();
}
