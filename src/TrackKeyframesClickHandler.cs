using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hit-tests keyframes on one track and either starts a keyframe drag or forwards the pointer event
/// to nextPassDownInteractionHandler, so clicks on empty space reach whatever sits below.
/// </summary>
public class TrackKeyframesClickHandler : UIBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler, IBoxSelectable, IPassDownInteractionHandler
{
	[SerializeField]
	public IPassDownInteractionHandler nextPassDownInteractionHandler;
	private bool passClearOnUp;
	[SerializeField]
	protected RectTransform dragContainer;
	[SerializeField]
	protected RectTransform boundsPositionReference;
	[SerializeField]
	private UIBoxSelection boxSelection;
	[SerializeField]
	private bool evaluateYForClick;
	private bool interactionlocked;
	private Vector2 yMinMax;
	private RectTransform _rt;
	private RectTransform rt
	{
		get
		{
			if (_rt == null)
			{
				_rt = transform as RectTransform;
			}
			return _rt;
		}
	}
	private ConsolidatedTrackKeyframesView parentConsolidatedView;
	public void Configure(ConsolidatedTrackKeyframesView parentConsolidatedView)
	{
		this.parentConsolidatedView = parentConsolidatedView;
		boxSelection.RegisterAdditionalBoxSelectable(this);
	}
	public void UpdateYMinMax(Vector2 yMinMax)
	{
		this.yMinMax = yMinMax;
	}
	public void Dispose()
	{
		boxSelection.DeregestierAdditionalBoxSelectable(this);
	}
	/// <summary>
	/// Clamps to [0, keyframes.Length - 1]; with xSpacing 10, x = 35 gives frame 3 and x = -4 gives
	/// 0.
	/// </summary>
	private int GetFrameNumberForXPos(float xPos)
	{
		int num = Mathf.FloorToInt(xPos / parentConsolidatedView.xSpacing);
		if (num < 0)
		{
			num = 0;
		}
		if (num >= parentConsolidatedView.keyframes.Length)
		{
			num = parentConsolidatedView.keyframes.Length - 1;
		}
		return num;
	}
	/// <summary>
	/// Returns every non-null frame whose drawn keyframe covers the point, nearest-right first;
	/// empty when the point lies past the visual of the frame it lands on.
	/// </summary>
	private List<int> GetKeyframesForFrameWithVisual(float xPointInContainer)
	{
		List<int> list = new List<int>();
		// Shifts by half a keyframe width because each visual is centred on its frame position, so
		// a click just left of a frame still hits it.
		xPointInContainer += parentConsolidatedView.keyframeWidth / 2f;
		int num = GetFrameNumberForXPos(xPointInContainer);
		if (xPointInContainer > (float)num * parentConsolidatedView.xSpacing + parentConsolidatedView.keyframeWidth)
		{
			return list;
		}
		float num2 = (float)num * parentConsolidatedView.xSpacing + parentConsolidatedView.keyframeWidth;
		// Walks left while a frame's right edge still reaches the point, since with keyframeWidth
		// larger than xSpacing several visuals can overlap.
		while (num2 >= xPointInContainer)
		{
			// num can go negative on the last pass and would index out of range without this
			// check.
			if (num >= 0 && parentConsolidatedView.keyframes[num] != null)
			{
				list.Add(num);
			}
			num--;
			num2 = (float)num * parentConsolidatedView.xSpacing + parentConsolidatedView.keyframeWidth;
		}
		return list;
	}
	private int? GetCurrentMouseOverKeyframeIndex()
	{
		Vector2 vector;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Input.mousePosition, null, out vector);
		List<int> keyframesForFrameWithVisual = GetKeyframesForFrameWithVisual(vector.x);
		if (!evaluateYForClick)
		{
			if (keyframesForFrameWithVisual.Count == 0)
			{
				return null;
			}
			return keyframesForFrameWithVisual[0];
		}
		// With Y evaluation only a keyframe whose drawn height covers the cursor counts, so
		// overlapping frames are told apart by value.
		if (keyframesForFrameWithVisual.Count == 0)
		{
			return null;
		}
		for (int i = 0; i < keyframesForFrameWithVisual.Count; i++)
		{
			if (YPosWithinKF(keyframesForFrameWithVisual[i], vector.y))
			{
				return keyframesForFrameWithVisual[i];
			}
		}
		return null;
	}
	internal void LockInteraction(bool locked)
	{
		interactionlocked = locked;
	}
	private bool YPosWithinKF(int frame, float yPos)
	{
		// Non-movement keyframes have no vertical position and never match on Y.
		MovementKeyframe movementKeyframe = parentConsolidatedView.keyframes[frame] as MovementKeyframe;
		if (movementKeyframe == null)
		{
			return false;
		}
		// Movement is a 0..1 value mapped into yMinMax; with yMinMax (0, 100) and Movement 0.25
		// the centre is 25.
		float num = Mathf.Lerp(yMinMax.x, yMinMax.y, movementKeyframe.Movement);
		return yPos >= num - parentConsolidatedView.keyframeWidth / 2f && yPos <= num + parentConsolidatedView.keyframeWidth / 2f;
	}
	public void HandleEdgeClick(BaseEventData eventData)
	{
		OnPointerDown(eventData as PointerEventData);
	}
	public void HandleEdgeDragBegin(BaseEventData eventData)
	{
		OnBeginDrag(eventData as PointerEventData);
	}
	public void HandleEdgeDrag(BaseEventData eventData)
	{
		OnDrag(eventData as PointerEventData);
	}
	public void HandleEdgeDragEnd(BaseEventData eventData)
	{
		OnEndDrag(eventData as PointerEventData);
	}
	public void OnPointerDown(PointerEventData eventData)
	{
		// Reset first so a stale offset from an earlier direct press does not shift this drag.
		passClearOnUp = false;
		directSelectedDragXOffset = 0f;
		int? currentMouseOverKeyframeIndex = GetCurrentMouseOverKeyframeIndex();
		if (!currentMouseOverKeyframeIndex.HasValue)
		{
			validDragBegan = false;
			// Empty press: remember to forward the matching PointerUp so the handler below sees a
			// full click.
			passClearOnUp = true;
			if (nextPassDownInteractionHandler != null)
			{
				nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.PointerDown, eventData);
			}
			return;
		}
		IFrameContainer frame = parentConsolidatedView.keyframes[currentMouseOverKeyframeIndex.Value];
		validDragBegan = true;
		// frame is dereferenced here before the null check below, so that branch only runs when
		// Frame can be read.
		draggedFrame = frame.Frame;
		if (frame == null)
		{
			Debug.LogWarning("should have clicked on a keyframe but didn't...");
			parentConsolidatedView.parentKeyframesView.HandleViewportClick();
			parentConsolidatedView.dataProvider.HandleTrackClickPointerDown(null);
		}
		else if (!interactionlocked)
		{
			parentConsolidatedView.dataProvider.HandleTrackClickPointerDown(frame);
		}
	}
	/// <summary>
	/// Entry for presses on a keyframe visual itself; stores where inside the keyframe the pointer
	/// grabbed so the drag keeps that offset instead of snapping the frame start to the cursor.
	/// </summary>
	public void HandlePointerDownOnFrame(IFrameContainer frame, PointerEventData eventData)
	{
		if (parentConsolidatedView.keyframes[frame.Frame] != null && !interactionlocked)
		{
			validDragBegan = true;
			draggedFrame = frame.Frame;
			parentConsolidatedView.dataProvider.HandleTrackClickPointerDown(frame);
			Vector2 zero = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, eventData.position, null, out zero);
			float num = parentConsolidatedView.xSpacing * (float)frame.Frame;
			// With xSpacing 10, frame 4 and pointer at x 43 the offset is 3.
			directSelectedDragXOffset = zero.x - num;
		}
	}
	public void OnPointerUp(PointerEventData eventData)
	{
		if (nextPassDownInteractionHandler != null && passClearOnUp)
		{
			nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.PointerUp, eventData);
		}
	}
	private bool validDragBegan;
	private int draggedFrame;
	private float directSelectedDragXOffset;
	/// <summary>
	/// Drag events follow the decision made on pointer down: either this handler owns the drag or
	/// it is forwarded.
	/// </summary>
	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		if (validDragBegan)
		{
			if (interactionlocked)
			{
				return;
			}
			Vector2 zero = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, eventData.position, null, out zero);
			zero.x -= directSelectedDragXOffset;
			float num = 0f;
			if (evaluateYForClick && parentConsolidatedView.keyframes[draggedFrame] is MovementKeyframe)
			{
				num = (parentConsolidatedView.keyframes[draggedFrame] as MovementKeyframe).Movement;
			}
			KeyframeDragHandler.Instance.HandleDragStart(zero, false, draggedFrame, num);
		}
		else if (nextPassDownInteractionHandler != null)
		{
			nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.BeginDrag, eventData);
		}
	}
	public virtual void OnDrag(PointerEventData eventData)
	{
		if (validDragBegan)
		{
			if (interactionlocked)
			{
				return;
			}
			Vector2 zero = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, eventData.position, null, out zero);
			zero.x -= directSelectedDragXOffset;
			KeyframeDragHandler.Instance.HandleDrag(zero);
		}
		else if (nextPassDownInteractionHandler != null)
		{
			nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.Drag, eventData);
		}
	}
	public virtual void OnEndDrag(PointerEventData eventData)
	{
		if (validDragBegan)
		{
			// While locked the drag state is kept, so a later unlocked EndDrag still ends it.
			if (!interactionlocked)
			{
				KeyframeDragHandler.Instance.HandleDragEnd();
				validDragBegan = false;
				draggedFrame = 0;
			}
		}
		else if (nextPassDownInteractionHandler != null)
		{
			nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.EndDrag, eventData);
		}
	}
	public RectTransform GetRectTransform()
	{
		return transform as RectTransform;
	}
	/// <summary>
	/// Box selection: returns selectables whose visuals intersect the box; always empty while
	/// interaction is locked.
	/// </summary>
	public HashSet<ISelectable> GetSelectables(Vector2 startPos, Vector2 endPos)
	{
		HashSet<ISelectable> hashSet = new HashSet<ISelectable>();
		if (interactionlocked)
		{
			return hashSet;
		}
		Vector2 anchoredPosition = boundsPositionReference.anchoredPosition;
		// Orders both axes so the box works whichever corner the drag started from.
		Vector2 vector = ((startPos.x < endPos.x) ? new Vector2(startPos.x, endPos.x) : new Vector2(endPos.x, startPos.x));
		Vector2 zero = Vector2.zero;
		Vector2 vector2 = ((startPos.y < endPos.y) ? new Vector2(startPos.y, endPos.y) : new Vector2(endPos.y, startPos.y));
		Vector2 vector3 = vector2;
		vector3 = vector2;
		if (!evaluateYForClick)
		{
			// Without Y evaluation the track is a single row of height keyframeWidth around the
			// reference's y; the box must overlap that row.
			zero = new Vector2(anchoredPosition.y - parentConsolidatedView.keyframeWidth / 2f, anchoredPosition.y + parentConsolidatedView.keyframeWidth / 2f);
		}
		else
		{
			// Shifts box Y by the reference height to bring it into the same space as yMinMax.
			vector3 = new Vector2(boundsPositionReference.rect.height + vector3.x, boundsPositionReference.rect.height + vector3.y);
		}
		if (evaluateYForClick || (vector3.x < zero.y && vector3.y > zero.x) || (vector3.y > zero.x && vector3.x < zero.y))
		{
			int num = 0;
			// A box starting left of zero begins at frame 0 rather than hit-testing a negative
			// position.
			if (vector.x > 0f)
			{
				List<int> keyframesForFrameWithVisual = GetKeyframesForFrameWithVisual(vector.x);
				if (keyframesForFrameWithVisual.Count == 0)
				{
					num = GetFrameNumberForXPos(vector.x + parentConsolidatedView.keyframeWidth / 2f) + 1;
				}
				else
				{
					num = keyframesForFrameWithVisual[0];
				}
			}
			List<int> keyframesForFrameWithVisual2 = GetKeyframesForFrameWithVisual(vector.y);
			int num2 = 0;
			// When the box edge is not on a visual, fall back to the frame under that x so the
			// range still covers everything in between.
			if (keyframesForFrameWithVisual2.Count == 0)
			{
				num2 = GetFrameNumberForXPos(vector.y);
			}
			else
			{
				num2 = keyframesForFrameWithVisual2[0];
			}
			for (int i = num; i <= num2; i++)
			{
				if (parentConsolidatedView.keyframes[i] != null)
				{
					foreach (ISelectable item in parentConsolidatedView.dataProvider.GetSelectablesForFrame(parentConsolidatedView, i))
					{
						if (evaluateYForClick)
						{
							if (item is MovementKeyframe)
							{
								float num3 = Mathf.Lerp(yMinMax.x, yMinMax.y, (item as MovementKeyframe).Movement);
								zero = new Vector2(num3 - parentConsolidatedView.keyframeWidth / 2f, num3 + parentConsolidatedView.keyframeWidth / 2f);
								if ((vector3.x < zero.y && vector3.y > zero.x) || (vector3.y > zero.x && vector3.x < zero.y))
								{
									hashSet.Add(item);
								}
							}
						}
						else
						{
							hashSet.Add(item);
						}
					}
				}
			}
		}
		return hashSet;
	}
	/// <summary>
	/// Lets another handler pass events down into this one; unhandled types continue down the
	/// chain.
	/// </summary>
	public void HandleInteraction(EventTriggerType triggerType, PointerEventData eventData)
	{
		switch (triggerType)
		{
		case EventTriggerType.BeginDrag:
			OnBeginDrag(eventData);
			break;
		case EventTriggerType.Drag:
			OnDrag(eventData);
			break;
		case EventTriggerType.EndDrag:
			OnEndDrag(eventData);
			break;
		case EventTriggerType.PointerDown:
			OnPointerDown(eventData);
			break;
		case EventTriggerType.PointerUp:
			OnPointerUp(eventData);
			break;
		default:
			if (nextPassDownInteractionHandler != null)
			{
				nextPassDownInteractionHandler.HandleInteraction(triggerType, eventData);
			}
			break;
		}
	}
}
