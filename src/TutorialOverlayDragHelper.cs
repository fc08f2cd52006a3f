/*
 * Lets the user drag the tutorial frame inside dragContainer. The anchored position is clamped on
 * each axis to the range 0 to container size minus frame size. The frame can also be placed at a
 * normalized preset position and shifted when it collapses. Collapsing adds an offset to y that
 * expanding subtracts again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TutorialOverlayDragHelper : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler
{
    [SerializeField]
    RectTransform dragContainer;
    Vector2 internalDragOrigination = Vector2.zero;
    float minimizeOffset = 0;
    [SerializeField]
    float minimizedHeight;

    public void OnEndDrag(PointerEventData eventData)
    {
        
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The grab point inside the frame is stored so that OnDrag keeps it under the pointer
        // instead of snapping the frame's origin to the pointer.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, eventData.position, null, out internalDragOrigination);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 dragPosition = Vector2.zero;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, eventData.position, null, out dragPosition);

        Vector2 newPos = dragPosition - internalDragOrigination;

        if (newPos.x < 0)
            newPos.x = 0;

        if (newPos.y < 0)
            newPos.y = 0;

        Vector2 currentFrameRect = (transform as RectTransform).rect.size;
        Vector2 maxWidthHeightForFrame = dragContainer.rect.size;

        // With a 1920 by 1080 container and a 400 by 300 frame, x stays within 0 to 1520 and y
        // within 0 to 780.
        if (newPos.x + currentFrameRect.x > maxWidthHeightForFrame.x)
            newPos.x = maxWidthHeightForFrame.x - currentFrameRect.x;

        if (newPos.y + currentFrameRect.y > maxWidthHeightForFrame.y)
            newPos.y = maxWidthHeightForFrame.y - currentFrameRect.y;

        (transform as RectTransform).anchoredPosition = newPos;
    }

    public void SetNormalizedPosition(Vector2 startPosNormalized)
    {
        Vector2 currentFrameRect = (transform as RectTransform).rect.size;
        // With those sizes, a normalized (0.5, 0.5) gives (760, 390); (0, 0) and (1, 1) are the
        // two ends of the drag range.
        Vector2 startPos = (dragContainer.rect.size - currentFrameRect) * startPosNormalized;
        (transform as RectTransform).anchoredPosition = startPos;
    }

    public void OffsetPosForMinimize ()
    {
        Vector2 currentFrameRect = (transform as RectTransform).rect.size;
        // Reads the expanded height, so it must run before the collapsed UI swaps in. A 300 high
        // frame with minimizedHeight 40 moves up by 260.
        minimizeOffset = currentFrameRect.y - minimizedHeight;
        (transform as RectTransform).anchoredPosition = new Vector2((transform as RectTransform).anchoredPosition.x, (transform as RectTransform).anchoredPosition.y + minimizeOffset);
    }

    public void OffsetPosForMaximize()
    {
        (transform as RectTransform).anchoredPosition = new Vector2((transform as RectTransform).anchoredPosition.x, (transform as RectTransform).anchoredPosition.y - minimizeOffset);
        // Removing the offset near the bottom could push y below 0, so y is floored there.
        if((transform as RectTransform).anchoredPosition.y < 0)
        {
            (transform as RectTransform).anchoredPosition = new Vector2((transform as RectTransform).anchoredPosition.x, 0);
        }
    }
}
