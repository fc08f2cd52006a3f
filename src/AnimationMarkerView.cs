/*
 * Shows one animation marker as a UI image that recolors itself when the marker selection set
 * selects or deselects it, and turns pointer presses into selection changes. Drags are converted
 * into points in the container rect's local space and forwarded to a shared drag handler, with the
 * marker's frame given only at drag start. Configure must run before any pointer or drag callback,
 * since they all use the marker it stores.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AnimationMarkerView : MonoBehaviour, ISelectableView, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public AnimationMarker marker;
    public Image image;

    [SerializeField]
    private Color selectedColor = Color.white;
    [SerializeField]
    private Color unselectedColor = Color.white;

    [SerializeField]
    private AnimationMarkersDragHandler markersDragHandler;
    [SerializeField]
    protected RectTransform container;

    public void Configure(AnimationMarker marker)
    {
        this.marker = marker;
        // Registration ties this marker to this view in the marker selection set; OnDestroy
        // removes the same pair.
        StudioSelectionManager.Instance.AnimationMakerSelectionSet.RegisterSelectableView(marker, this);
    }

    public void OnDestroy()
    {
        // The manager may already be gone during teardown, in which case deregistration is
        // skipped.
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.DeregisterSelectableView(marker, this);
        }
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public ISelectable GetSelectable()
    {
        return marker;
    }

    public void SetViewSelected()
    {
        image.color = selectedColor;
    }

    public void SetViewUnselected()
    {
        image.color = unselectedColor;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Read before any change, so the Ctrl/Command branch toggles from the state at the moment
        // of the press.
        bool wasSelectedOnDown = StudioSelectionManager.Instance.AnimationMakerSelectionSet.itemIsSelected(marker);

        // Shift only adds and Ctrl/Command toggles. A plain press replaces the selection only when
        // the marker was unselected, so pressing one member of a multi-selection leaves the group
        // selected for a drag.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.AddToSelection(marker);
        else if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.RightControl))
        {
            if (wasSelectedOnDown)
            {
                StudioSelectionManager.Instance.AnimationMakerSelectionSet.RemoveFromSelection(marker);
            }
            else
            {
                StudioSelectionManager.Instance.AnimationMakerSelectionSet.AddToSelection(marker);
            }
        }
        else if (!wasSelectedOnDown)
        {
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.SetSelection(marker);
        }
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        Vector2 localPos = Vector2.zero;
        // The screen position becomes a point in container's local space, the space the drag
        // handler receives.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, null, out localPos);

        // The marker's frame is passed only here; later drag calls send positions alone.
        markersDragHandler.HandleDragStart(localPos, marker.frame);
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        Vector2 localPos = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, null, out localPos);
        markersDragHandler.HandleDrag(localPos);

    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        markersDragHandler.HandleDragEnd();
    }
}
