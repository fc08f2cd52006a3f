/*
 * Drives a 2D blend pad. A press or drag on the area maps the pointer to a 0..1 position on each
 * axis, moves the handle there, and sends it to the blend view. The dragging flag makes every
 * BeginExpress sent to the view pair with exactly one EndExpress. This holds whether the gesture
 * ends with a drag ending or with interactivity being locked. Configure must run before input,
 * because the handlers send nothing while no view is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The 2D pad of a pose blend view: dragging moves the handle inside the area and sends the
/// position, 0..1 on each axis, to the view, which jogs the blend.
/// </summary>
public class PoseBlend2DDragger : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform area;
    public RectTransform handle;

    private PoseBlend poseBlend;
    private PoseBlendViewPrefab blendView;
    private bool interactable = true;
    private bool dragging = false;

    public void Configure(PoseBlend poseBlend, PoseBlendViewPrefab blendView)
    {
        this.poseBlend = poseBlend;
        this.blendView = blendView;
    }

    /// <summary>
    /// Places the handle at a 0..1 position without sending anything.
    /// </summary>
    public void UpdatePosition(Vector2 normalizedPosition)
    {
        if (handle == null || area == null)
        {
            return;
        }
        Rect rect = area.rect;
        // Each axis is mapped from 0..1 into the area's rect. For example, x 0.5 on a rect from
        // -50 to 50 gives 0. The handle's z is kept.
        handle.localPosition = new Vector3(Mathf.Lerp(rect.xMin, rect.xMax, normalizedPosition.x), Mathf.Lerp(rect.yMin, rect.yMax, normalizedPosition.y), handle.localPosition.z);
    }

    public void LockInteractivity()
    {
        interactable = false;
        // An in-progress drag is closed here, so the view gets its EndExpress even though
        // OnEndDrag will now skip it.
        if (dragging)
        {
            dragging = false;
            blendView.EndExpress();
        }
    }

    public void UnlockInteractivity()
    {
        interactable = true;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (interactable && blendView != null)
        {
            dragging = true;
            blendView.BeginExpress();
            // The position is sent at once, so a plain click without a drag also moves the blend.
            SendPosition(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // A press has usually started the drag already. The check prevents a second BeginExpress.
        if (interactable && blendView != null && !dragging)
        {
            dragging = true;
            blendView.BeginExpress();
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (dragging)
        {
            SendPosition(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (dragging)
        {
            dragging = false;
            blendView.EndExpress();
        }
    }

    private void SendPosition(PointerEventData eventData)
    {
        // Without an area, the component's own RectTransform is used.
        RectTransform rectTransform = area != null ? area : transform as RectTransform;
        // The null camera fits a screen-space overlay canvas. If the point cannot be mapped,
        // nothing is sent.
        if (rectTransform == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, null, out Vector2 local))
        {
            return;
        }
        Rect rect = rectTransform.rect;
        // InverseLerp clamps to 0..1, so a pointer outside the area pins the handle to the nearest
        // edge. For example, x = 80 on a rect from -50 to 50 gives 1.
        Vector2 normalized = new Vector2(Mathf.InverseLerp(rect.xMin, rect.xMax, local.x), Mathf.InverseLerp(rect.yMin, rect.yMax, local.y));
        UpdatePosition(normalized);
        blendView.HandleDrag(normalized.x, normalized.y);
    }
}
