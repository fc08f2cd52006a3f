/*
 * Lets the user resize a tab's content area by dragging this handle vertically, and shows a custom
 * cursor while the pointer is over the handle. Each drag step turns the pointer height into a
 * clamped content height and broadcasts it as an event. dragBegun and inView together decide when
 * the default cursor returns, so leaving the handle mid-drag keeps the custom cursor until the
 * drag ends.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimatePanelResizeDragHandler : MonoBehaviour, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
{
	private CanvasScaler canvasScaler;
	[SerializeField]
	private Texture2D cursor;
	[SerializeField]
	private Vector2 hotSpot = Vector2.zero;
	[SerializeField]
	private float minSize;
	[SerializeField]
	private float minDistanceFromTop;
	private RectTransform rt;
	private RectTransform cvsRT;
	private bool dragBegun;
	private bool inView;
	private void Awake()
	{
		canvasScaler = GetComponentInParent<CanvasScaler>();
		rt = transform as RectTransform;
		cvsRT = canvasScaler.transform as RectTransform;
	}
	public void OnBeginDrag(PointerEventData eventData)
	{
		dragBegun = true;
	}
	public void OnDrag(PointerEventData eventData)
	{
		// Pointer y minus half the handle's height, converted from screen pixels to canvas units;
		// e.g. y 800, a handle 20 tall and scale 2 give (800 - 10) / 2 = 395.
		float newHeight = (eventData.position.y - rt.rect.size.y / 2f) / canvasScaler.scaleFactor;
		if (newHeight < minSize)
		{
			newHeight = minSize;
		}
		float canvasHeight = cvsRT.rect.size.y;
		if (newHeight > canvasHeight - minDistanceFromTop)
		{
			newHeight = canvasHeight - minDistanceFromTop;
		}
		EventsManager.Instance.SendEvent(new UIEvent_TabContentSizeChange(newHeight));
	}
	public void OnEndDrag(PointerEventData eventData)
	{
		dragBegun = false;
		if (!inView)
		{
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
	}
	public void OnPointerEnter(PointerEventData eventData)
	{
		Cursor.SetCursor(cursor, hotSpot, CursorMode.Auto);
		inView = true;
	}
	public void OnPointerExit(PointerEventData eventData)
	{
		if (!dragBegun)
		{
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
		inView = false;
	}
}
