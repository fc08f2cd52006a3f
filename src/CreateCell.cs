using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A cell of the create menu. Clicking it creates its thing; dragging it out of the menu and
/// letting go outside creates it too, with draggedOut set. A drag released over the menu does
/// nothing.
/// </summary>
public abstract class CreateCell : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// The menu area; a drag has to end outside it to count. The cell's parent when not set.
    /// </summary>
    public RectTransform menuBounds;

    private bool dragging = false;

    public abstract void DoCreate(bool draggedOut);

    public void OnPointerClick(PointerEventData eventData)
    {
        // The click that ends a drag is not a second create.
        if (!dragging && !eventData.dragging)
        {
            DoCreate(false);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;
        RectTransform bounds = menuBounds != null ? menuBounds : transform.parent as RectTransform;
        if (bounds == null || !RectTransformUtility.RectangleContainsScreenPoint(bounds, eventData.position))
        {
            DoCreate(true);
        }
    }
}
