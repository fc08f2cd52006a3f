/*
 * Turns a drag over an area into a box selection and passes clicks on to the next handler.
 * HandleInteraction is the entry point: a press records the start and is passed down, BeginDrag
 * starts the box, and Drag and EndDrag resize it. A release is passed down only when no box was
 * drawn. Each resize rebuilds the whole selection from the starting selection plus everything the
 * registered IBoxSelectable objects report between the two corners. Configure must supply a
 * selection set first, because without one no box starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drag-box selection over a timeline. Pointer input reaches it from the layers above; a drag
/// draws the box and selects what every registered IBoxSelectable reports inside it (added to the
/// current selection with Shift or Ctrl/Cmd). A click without a drag goes on to
/// nextPassDownInteractionHandler. Box corners are given in the area's local space.
/// </summary>
public class UIBoxSelection : MonoBehaviour, IPassDownInteractionHandler
{
    /// <summary>
    /// Receives the presses, clicks and other pointer events this component does not use itself; it
    /// may be null.
    /// </summary>
    public IPassDownInteractionHandler nextPassDownInteractionHandler;
    public RectTransform boxVisual;

    private SelectionSet selectionSet;
    private RectTransform area;
    private Action onBoxSelectionEnded;
    /// <summary>
    /// RegisterAdditionalBoxSelectable keeps nulls and duplicates out of this list.
    /// </summary>
    private readonly List<IBoxSelectable> boxSelectables = new List<IBoxSelectable>();

    private Vector2 startPos;
    private bool boxDragging = false;
    /// <summary>
    /// Set when a box starts and cleared by the next press; it decides whether PointerUp is passed
    /// down.
    /// </summary>
    private bool draggedSincePress = false;
    /// <summary>
    /// The selection as it stood when the box started, empty unless a modifier key was held. Each
    /// box update adds to a copy of it, so items that leave the box are deselected again.
    /// </summary>
    private List<ISelectable> selectionAtStart = new List<ISelectable>();

    /// <summary>
    /// area is where box corners are measured (this object's transform when null);
    /// onBoxSelectionEnded, when given, runs after each finished box.
    /// </summary>
    public void Configure(SelectionSet selectionSet, RectTransform area, Action onBoxSelectionEnded)
    {
        this.selectionSet = selectionSet;
        this.area = area;
        this.onBoxSelectionEnded = onBoxSelectionEnded;
        if (boxVisual != null)
        {
            // The box stays hidden until a drag starts.
            boxVisual.gameObject.SetActive(false);
        }
    }

    public void RegisterAdditionalBoxSelectable(IBoxSelectable boxSelectable)
    {
        if (boxSelectable != null && !boxSelectables.Contains(boxSelectable))
        {
            boxSelectables.Add(boxSelectable);
        }
    }

    public void DeregestierAdditionalBoxSelectable(IBoxSelectable boxSelectable)
    {
        boxSelectables.Remove(boxSelectable);
    }

    public void HandleInteraction(EventTriggerType triggerType, PointerEventData eventData)
    {
        switch (triggerType)
        {
            case EventTriggerType.PointerDown:
                draggedSincePress = false;
                startPos = ToLocal(eventData.position);
                // Presses always go down, so lower layers see them even when a drag follows.
                PassDown(triggerType, eventData);
                break;
            case EventTriggerType.BeginDrag:
                BeginBox(eventData);
                break;
            case EventTriggerType.Drag:
                // Drag events are ignored when no box was started, which is the case when there is
                // no selection set.
                if (boxDragging)
                {
                    UpdateBox(ToLocal(eventData.position));
                }
                break;
            case EventTriggerType.EndDrag:
                if (boxDragging)
                {
                    UpdateBox(ToLocal(eventData.position));
                    EndBox();
                }
                break;
            case EventTriggerType.PointerUp:
                // A press that turned into a box is not a click on empty space.
                if (!draggedSincePress)
                {
                    PassDown(triggerType, eventData);
                }
                break;
            default:
                PassDown(triggerType, eventData);
                break;
        }
    }

    private void BeginBox(PointerEventData eventData)
    {
        if (selectionSet == null)
        {
            return;
        }
        boxDragging = true;
        draggedSincePress = true;
        // Uses pressPosition, so the box starts where the press happened even though BeginDrag
        // fires only after the pointer has moved past the drag threshold.
        startPos = ToLocal(eventData.pressPosition);
        // Holding any Shift, Ctrl or Command key makes the box extend the current selection
        // instead of replacing it.
        bool additive = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
        selectionAtStart = additive ? new List<ISelectable>(selectionSet.CurrentSelection) : new List<ISelectable>();
        if (boxVisual != null)
        {
            boxVisual.gameObject.SetActive(true);
        }
        UpdateBox(ToLocal(eventData.position));
    }

    private void UpdateBox(Vector2 endPos)
    {
        if (boxVisual != null)
        {
            // The visual is centred between the two corners and sized by their absolute
            // differences, so dragging in any direction works; its z position is kept.
            boxVisual.localPosition = new Vector3((startPos.x + endPos.x) / 2f, (startPos.y + endPos.y) / 2f, boxVisual.localPosition.z);
            boxVisual.sizeDelta = new Vector2(Mathf.Abs(endPos.x - startPos.x), Mathf.Abs(endPos.y - startPos.y));
        }

        List<ISelectable> selection = new List<ISelectable>(selectionAtStart);
        // Iterates over a copy, so registering or deregistering during GetSelectables cannot break
        // the loop.
        foreach (IBoxSelectable boxSelectable in new List<IBoxSelectable>(boxSelectables))
        {
            foreach (ISelectable selectable in boxSelectable.GetSelectables(startPos, endPos))
            {
                // An item that several selectables report, or that is already in the starting
                // selection, is added only once.
                if (!selection.Contains(selectable))
                {
                    selection.Add(selectable);
                }
            }
        }
        // The selection is replaced on every drag step, not only when the drag ends.
        selectionSet.SetSelection(selection);
    }

    private void EndBox()
    {
        boxDragging = false;
        if (boxVisual != null)
        {
            boxVisual.gameObject.SetActive(false);
        }
        // Runs once per finished box, after the visual is hidden.
        onBoxSelectionEnded?.Invoke();
    }

    private Vector2 ToLocal(Vector2 screenPosition)
    {
        // Falls back to this object's RectTransform and passes a null camera, as Unity expects for
        // screen-space overlay canvases. If there is no rect or the conversion fails, the screen
        // position is returned unchanged.
        RectTransform rect = area != null ? area : transform as RectTransform;
        if (rect != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPosition, null, out Vector2 local))
        {
            return local;
        }
        return screenPosition;
    }

    private void PassDown(EventTriggerType triggerType, PointerEventData eventData)
    {
        nextPassDownInteractionHandler?.HandleInteraction(triggerType, eventData);
    }
}
