/*
 * Turns pointer input on a row of keyframe visuals into keyframe presses, drags and box-selection
 * hits, and forwards whatever it does not consume to the next handler in a chain. Pointer down
 * hit-tests the mouse against keyframe squares, optionally by height too. A hit records the frame
 * for the later begin, drag and end calls, which feed the shared KeyframeDragHandler. A miss
 * forwards that press, its pointer up and its drags down the chain. Configure must run before
 * input, since every hit test reads the parent view's spacing, width and keyframe array.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.EventSystems;

public class TrackKeyframesClickHandler : UIBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler, IBoxSelectable, IPassDownInteractionHandler
{
	[SerializeField]
	public IPassDownInteractionHandler nextPassDownInteractionHandler;
	/// <summary>
	/// Set when a press missed every keyframe, so the matching pointer up is forwarded too.
	/// </summary>
	private bool passClearOnUp;
	[SerializeField]
	protected RectTransform dragContainer;
	[SerializeField]
	protected RectTransform boundsPositionReference;
	[SerializeField]
	private UIBoxSelection boxSelection;
	[SerializeField]
	private bool evaluateYForClick;
	/// <summary>
	/// While true, keyframe presses, drags and box selection do nothing, though missed presses
	/// still pass down the chain.
	/// </summary>
	private bool interactionlocked;
	/// <summary>
	/// Row-local y range that keyframe Movement 0..1 maps onto when hit-testing by height.
	/// </summary>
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
	private int GetFrameNumberForXPos(float xPos)
	{
		// Slot whose left edge is at or before xPos, clamped to 0..Length-1; e.g. spacing 10 and x
		// 37 give 3, x -5 gives 0. An empty array yields -1.
		int frame = Mathf.FloorToInt(xPos / parentConsolidatedView.xSpacing);
		if (frame < 0)
		{
			frame = 0;
		}
		if (frame >= parentConsolidatedView.keyframes.Length)
		{
			frame = parentConsolidatedView.keyframes.Length - 1;
		}
		return frame;
	}
	private List<int> GetKeyframesForFrameWithVisual(float xPointInContainer)
	{
		List<int> hitFrames = new List<int>();
		// Each square is centred on frame * xSpacing, so after this shift it spans frame *
		// xSpacing to frame * xSpacing + keyframeWidth.
		xPointInContainer += parentConsolidatedView.keyframeWidth / 2f;
		int frame = GetFrameNumberForXPos(xPointInContainer);
		// A point past the floor slot's square lies in a gap, or beyond the last frame after
		// clamping, so nothing is hit.
		if (xPointInContainer > (float)frame * parentConsolidatedView.xSpacing + parentConsolidatedView.keyframeWidth)
		{
			return hitFrames;
		}
		float frameRightEdge = (float)frame * parentConsolidatedView.xSpacing + parentConsolidatedView.keyframeWidth;
		// Lower frames start further left, so only their right edges decide overlap, and the walk
		// collects overlapping non-null frames highest first. E.g. spacing 4, width 10, x 9 shifts
		// to 14, floor frame 3: right edges 22, 18 and 14 pass, frame 0's 10 stops, giving [3, 2,
		// 1].
		while (frameRightEdge >= xPointInContainer)
		{
			// frame can go negative on the last pass and would index out of range without this
			// check.
			if (frame >= 0 && parentConsolidatedView.keyframes[frame] != null)
			{
				hitFrames.Add(frame);
			}
			frame--;
			frameRightEdge = (float)frame * parentConsolidatedView.xSpacing + parentConsolidatedView.keyframeWidth;
		}
		return hitFrames;
	}
	private int? GetCurrentMouseOverKeyframeIndex()
	{
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Input.mousePosition, null, out localPoint);
		List<int> keyframesForFrameWithVisual = GetKeyframesForFrameWithVisual(localPoint.x);
		if (!evaluateYForClick)
		{
			if (keyframesForFrameWithVisual.Count == 0)
			{
				return null;
			}
			return keyframesForFrameWithVisual[0];
		}
		if (keyframesForFrameWithVisual.Count == 0)
		{
			return null;
		}
		// With height testing, the first (highest) frame whose square also covers the pointer's y
		// wins.
		for (int i = 0; i < keyframesForFrameWithVisual.Count; i++)
		{
			if (YPosWithinKF(keyframesForFrameWithVisual[i], localPoint.y))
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
		MovementKeyframe movementKeyframe = parentConsolidatedView.keyframes[frame] as MovementKeyframe;
		if (movementKeyframe == null)
		{
			return false;
		}
		// Movement 0 sits at yMinMax.x and 1 at yMinMax.y. E.g. range (-50, 50) and Movement 0.75
		// give centre 25, so width 10 hits 20..30.
		float keyframeCentreY = Mathf.Lerp(yMinMax.x, yMinMax.y, movementKeyframe.Movement);
		return yPos >= keyframeCentreY - parentConsolidatedView.keyframeWidth / 2f && yPos <= keyframeCentreY + parentConsolidatedView.keyframeWidth / 2f;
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
		passClearOnUp = false;
		// A press resolved by hit testing drags from the pointer itself, so any offset left by
		// HandlePointerDownOnFrame is cleared.
		directSelectedDragXOffset = 0f;
		int? currentMouseOverKeyframeIndex = GetCurrentMouseOverKeyframeIndex();
		if (!currentMouseOverKeyframeIndex.HasValue)
		{
			// validDragBegan false also sends the following drag calls down the chain.
			validDragBegan = false;
			passClearOnUp = true;
			if (nextPassDownInteractionHandler != null)
			{
				nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.PointerDown, eventData);
			}
			return;
		}
		IFrameContainer frame = parentConsolidatedView.keyframes[currentMouseOverKeyframeIndex.Value];
		validDragBegan = true;
		draggedFrame = frame.Frame;
		if (frame == null)
		{
			Debug.LogWarning("should have clicked on a keyframe but didn't...");
			parentConsolidatedView.parentKeyframesView.HandleViewportClick();
			parentConsolidatedView.dataProvider.HandleTrackClickPointerDown(null);
		}
		else if (!interactionlocked)
		{
			// When locked, the drag is still marked valid, but the drag handlers then return
			// without acting.
			parentConsolidatedView.dataProvider.HandleTrackClickPointerDown(frame);
		}
	}
	/// <summary>
	/// For a press already resolved to a frame: the stored offset makes later drag positions follow
	/// the frame's slot rather than the grab point. E.g. spacing 10, frame 5 at x 50 and a press at
	/// 53 store 3, so a drag reaching 80 reports 77.
	/// </summary>
	public void HandlePointerDownOnFrame(IFrameContainer frame, PointerEventData eventData)
	{
		if (parentConsolidatedView.keyframes[frame.Frame] != null && !interactionlocked)
		{
			validDragBegan = true;
			draggedFrame = frame.Frame;
			parentConsolidatedView.dataProvider.HandleTrackClickPointerDown(frame);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, eventData.position, null, out Vector2 pointerPos);
			float frameX = parentConsolidatedView.xSpacing * (float)frame.Frame;
			directSelectedDragXOffset = pointerPos.x - frameX;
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
	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		if (validDragBegan)
		{
			if (interactionlocked)
			{
				return;
			}
			RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, eventData.position, null, out Vector2 dragPos);
			dragPos.x -= directSelectedDragXOffset;
			float startMovement = 0f;
			if (evaluateYForClick && parentConsolidatedView.keyframes[draggedFrame] is MovementKeyframe)
			{
				startMovement = (parentConsolidatedView.keyframes[draggedFrame] as MovementKeyframe).Movement;
			}
			KeyframeDragHandler.Instance.HandleDragStart(dragPos, false, draggedFrame, startMovement);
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
			RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, eventData.position, null, out Vector2 dragPos);
			dragPos.x -= directSelectedDragXOffset;
			KeyframeDragHandler.Instance.HandleDrag(dragPos);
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
			// While locked, the drag state is left in place, so a later end without the lock still
			// finishes it.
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
	public HashSet<ISelectable> GetSelectables(Vector2 startPos, Vector2 endPos)
	{
		HashSet<ISelectable> selectables = new HashSet<ISelectable>();
		if (interactionlocked)
		{
			return selectables;
		}
		Vector2 anchoredPosition = boundsPositionReference.anchoredPosition;
		// Start and end are sorted per axis, so a box dragged in any direction gives min..max
		// ranges.
		Vector2 boxX = ((startPos.x < endPos.x) ? new Vector2(startPos.x, endPos.x) : new Vector2(endPos.x, startPos.x));
		Vector2 hitY = Vector2.zero;
		Vector2 boxY = ((startPos.y < endPos.y) ? new Vector2(startPos.y, endPos.y) : new Vector2(endPos.y, startPos.y));
		Vector2 boxYInRowSpace = boxY;
		// Without height testing, the whole row is one band, keyframeWidth tall around the
		// reference's anchored y. With it, the box's y is shifted by the reference's height and
		// each keyframe gets its own band below.
		if (!evaluateYForClick)
		{
			hitY = new Vector2(anchoredPosition.y - parentConsolidatedView.keyframeWidth / 2f, anchoredPosition.y + parentConsolidatedView.keyframeWidth / 2f);
		}
		else
		{
			boxYInRowSpace = new Vector2(boundsPositionReference.rect.height + boxYInRowSpace.x, boundsPositionReference.rect.height + boxYInRowSpace.y);
		}
		if (evaluateYForClick || (boxYInRowSpace.x < hitY.y && boxYInRowSpace.y > hitY.x) || (boxYInRowSpace.y > hitY.x && boxYInRowSpace.x < hitY.y))
		{
			int firstFrame = 0;
			// The scan starts at the highest frame whose square covers the left edge, or the slot
			// after a gap. E.g. spacing 10, width 6, left edge 14: shifted 17 misses slot 1's
			// square ending at 16, so the scan starts at frame 2.
			if (boxX.x > 0f)
			{
				List<int> firstEdgeFrames = GetKeyframesForFrameWithVisual(boxX.x);
				if (firstEdgeFrames.Count == 0)
				{
					firstFrame = GetFrameNumberForXPos(boxX.x + parentConsolidatedView.keyframeWidth / 2f) + 1;
				}
				else
				{
					firstFrame = firstEdgeFrames[0];
				}
			}
			List<int> lastEdgeFrames = GetKeyframesForFrameWithVisual(boxX.y);
			int lastFrame = 0;
			// In a gap the right edge stops at its own slot, whose square lies to its left. A box
			// with both edges in one gap gives first > last and selects nothing.
			if (lastEdgeFrames.Count == 0)
			{
				lastFrame = GetFrameNumberForXPos(boxX.y);
			}
			else
			{
				lastFrame = lastEdgeFrames[0];
			}
			for (int i = firstFrame; i <= lastFrame; i++)
			{
				// An occupied frame may yield several selectables. In height mode only
				// MovementKeyframes whose band overlaps the box are kept.
				if (parentConsolidatedView.keyframes[i] != null)
				{
					foreach (ISelectable item in parentConsolidatedView.dataProvider.GetSelectablesForFrame(parentConsolidatedView, i))
					{
						if (evaluateYForClick)
						{
							if (item is MovementKeyframe)
							{
								float keyframeCentreY = Mathf.Lerp(yMinMax.x, yMinMax.y, (item as MovementKeyframe).Movement);
								hitY = new Vector2(keyframeCentreY - parentConsolidatedView.keyframeWidth / 2f, keyframeCentreY + parentConsolidatedView.keyframeWidth / 2f);
								if ((boxYInRowSpace.x < hitY.y && boxYInRowSpace.y > hitY.x) || (boxYInRowSpace.y > hitY.x && boxYInRowSpace.x < hitY.y))
								{
									selectables.Add(item);
								}
							}
						}
						else
						{
							selectables.Add(item);
						}
					}
				}
			}
		}
		return selectables;
	}
	/// <summary>
	/// Lets an earlier handler forward events here; trigger types without a handler pass straight
	/// on down.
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
