/*
 * Draws and edits the Bezier tangent handles of a graph track's keyframes, and routes pointer
 * input between handle dragging and the next handler in a pass-down chain. SetHandles keeps a
 * dictionary of per-keyframe handle views in step with a given set, and UpdateAllHandles turns
 * their handle positions into squares and connector lines for two child renderers. Pointer-down
 * hit-tests the handles. If one is hit, the drag methods rewrite that keyframe's in or out tangent
 * and the end of the drag registers an undo state; otherwise each event is forwarded. Configure
 * must run first, since every path reads graphTrackView.
 */
using JalveVio.Core.Events;
using CalveVan;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GraphTrackHandlesView : MonoBehaviour, IPassDownInteractionHandler
{
    [SerializeField] private TimeStampView timeStampView;

    [SerializeField] private RectTransform selectionContainer;
    [SerializeField] private RectTransform dragContainer;

    [SerializeField] private JalveVio.Ixdevia.UI.ConsolidatedTrackHandleCellsView handlesCellView;
    [SerializeField] private OptimizedLineListRenderer lineListRenderer;

    /// <summary>
    /// handleSize is the side of the square hit area used in OnPointerDown, while handleSizeVisual
    /// is the drawn square size passed to handlesCellView, so the two can differ.
    /// </summary>
    [SerializeField] private float handleSize;
    [SerializeField] private float handleSizeVisual;

    [SerializeField] private Transform handleParent;
    [SerializeField] private Transform handleLineParent;

    /// <summary>
    /// Receives every event this view does not consume; when null, those events go nowhere.
    /// </summary>
    public IPassDownInteractionHandler nextPassDownInteractionHandler;
    /// <summary>
    /// Set on a missed pointer-down when the next handler is a UIBoxSelection, and cleared when a
    /// drag begins or when a forwarded drag ends.
    /// </summary>
    bool passViewportClickOnUp = false;
    /// <summary>
    /// True once a drag has started on a handle; OnPointerUp then keeps the pointer-up from the
    /// next handler.
    /// </summary>
    bool dragDidInit = false;

    private JalveVio.Ixdevia.UI.ConsolidatedGraphTrackKeyframesView graphTrackView;
    /// <summary>
    /// The keyframe whose handle was hit on pointer-down, or null when none was hit;
    /// handleDraggedInTangent picks the in tangent (true) or the out tangent (false), and
    /// handleDragCommandState holds the state captured before the drag for undo.
    /// </summary>
    private BotKeyframe handleDraggedKeyframe;
    private bool handleDraggedInTangent;
    private MovementKeyframeEditedCommandState handleDragCommandState;

    #region Standard Track Editor Methods

    /// <summary>
    /// Destroys the two child renderers that Configure moved under handleParent and
    /// handleLineParent.
    /// </summary>
    public void Dispose()
    {

        Destroy(handlesCellView.gameObject);
        Destroy(lineListRenderer.gameObject);
    }

    /// <summary>
    /// Must be called before SetHandles, UpdateAllHandles or any pointer input, since those read
    /// graphTrackView.track and xSpacing.
    /// </summary>
    public void Configure(
        JalveVio.Ixdevia.UI.ConsolidatedGraphTrackKeyframesView graphTrackView)
    {
        this.graphTrackView = graphTrackView;
        handlesCellView.transform.SetParent(handleParent);
        lineListRenderer.transform.SetParent(handleLineParent);

        handlesCellView.Configure();
        lineListRenderer.Configure();
    }

    /// <summary>
    /// Vertical range in local units: x is the y position of movement 0 and y that of movement 1,
    /// and the keyframe and drag mappings interpolate between them.
    /// </summary>
    [HideInInspector] public Vector2 yMinMax;

    public void UpdateYMinMax(Vector2 yMinMax)
    {
        this.yMinMax = yMinMax;
    }

    /// <summary>
    /// Diffs the wanted set against handleViews so existing handle views are kept. Only keyframes
    /// new to the set get a view, and views for keyframes no longer in it are dropped; the two sets
    /// are disjoint, so removing before adding does not change the result.
    /// </summary>
    public void SetHandles(HashSet<BotKeyframe> keyframes)
    {
        HashSet<BotKeyframe> handlesToAdd = new HashSet<BotKeyframe>();
        foreach (BotKeyframe handle in keyframes)
        {
            if (!handleViews.ContainsKey(handle))
            {
                handlesToAdd.Add(handle);
            }
        }

        HashSet<BotKeyframe> handlesToRemove = new HashSet<BotKeyframe>();

        foreach (BotKeyframe handle in handleViews.Keys)
        {
            if (!keyframes.Contains(handle))
            {
                handlesToRemove.Add(handle);
            }
        }

        RemoveHandles(handlesToRemove);
        AddHandles(handlesToAdd);
    }

    public void UpdateIndex(int index)
    {
    

    }

    private void RemoveHandles(HashSet<BotKeyframe> keyframes)
    {
        foreach (var key in keyframes)
        {
            handleViews.Remove(key);
        }
    }

    private void AddHandles(HashSet<BotKeyframe> keyframes)
    {
        foreach (var key in keyframes)
        {
            // Each keyframe is cast with as, so a keyframe that is not a MovementKeyframe reaches
            // the handle view as null.
            JalveVio.Ixdevia.UI.GraphHandleView handleView = new JalveVio.Ixdevia.UI.GraphHandleView(key as MovementKeyframe, this, timeStampView);

            handleViews.Add(key, handleView);
        }
    }

    /// <summary>
    /// Rebuilds the whole handle drawing: one square per present handle and one line from each
    /// handle to its keyframe. The first and last flags go to GetHandlePositions, and any handle
    /// returned as null is skipped.
    /// </summary>
    public void UpdateAllHandles()
    {
        BotKeyframe firstKeyframe = graphTrackView.track.GetFirstKeyframe();
        BotKeyframe lastKeyframe = graphTrackView.track.GetLastKeyframe();

        List<Vector2> rects = new List<Vector2>();
        List<Vector2> lines = new List<Vector2>();

        foreach (BotKeyframe keyframe in handleViews.Keys)
        {
            (Vector2? inHandlePos, Vector2? outHandlePos) = handleViews[keyframe].GetHandlePositions(
                keyframe == firstKeyframe, keyframe == lastKeyframe);

            // Keyframe anchor: x is frame times xSpacing and y is movement lerped into yMinMax, so
            // frame 30, xSpacing 4, movement 0.25 and yMinMax (0, 200) give (120, 50).
            Vector2 kfPosInViewSpace = new Vector2(keyframe.Frame * graphTrackView.xSpacing, 
                Mathf.Lerp(yMinMax.x, yMinMax.y, (keyframe as MovementKeyframe).Movement));

            if (inHandlePos != null)
            {
                rects.Add(inHandlePos.Value);

                // Lines are stored as consecutive point pairs, the layout
                // OptimizedLineListRenderer.SetData expects; each branch adds exactly two points,
                // so the count stays even.
                lines.Add(inHandlePos.Value);
                lines.Add(kfPosInViewSpace);
            }
            if (outHandlePos != null)
            {
                rects.Add(outHandlePos.Value);

                lines.Add(kfPosInViewSpace);
                lines.Add(outHandlePos.Value);
            }
        }

        handlesCellView.SetData(rects, handleSizeVisual);
        lineListRenderer.SetData(lines);

    }

    /// <summary>
    /// Resets the drag state, then hit-tests the cursor against each handle as a square of side
    /// handleSize centred on it, in selectionContainer's local space.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        passViewportClickOnUp = false;
        dragDidInit = false;
        handleDraggedKeyframe = null;
        handleDraggedInTangent = false;
        Vector2 localCursor;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(selectionContainer, eventData.position, null, out localCursor);

        float halfSize = handleSize / 2f;

        BotKeyframe firstKeyframe = graphTrackView.track.GetFirstKeyframe();
        BotKeyframe lastKeyframe = graphTrackView.track.GetLastKeyframe();

        foreach (BotKeyframe keyframe in handleViews.Keys)
        {
            (Vector2? inHandlePos, Vector2? outHandlePos) = handleViews[keyframe].GetHandlePositions(
                keyframe == firstKeyframe, keyframe == lastKeyframe);

            if (inHandlePos != null)
            {
                Vector2 pos = inHandlePos.Value;

                // Edges count as hits: with handleSize 10 and a handle at (100, 50), x from 95 to
                // 105 and y from 45 to 55 are accepted.
                if (localCursor.x >= pos.x - halfSize
                    && localCursor.x <= pos.x + halfSize
                    && localCursor.y >= pos.y - halfSize
                    && localCursor.y <= pos.y + halfSize)
                {
                    handleDraggedKeyframe = keyframe;
                    handleDraggedInTangent = true;
                    // Leaves the whole keyframe loop, so the first handle hit wins, and a
                    // keyframe's in handle is tested before its out handle.
                    break;
                }
            }
            if (outHandlePos != null)
            {
                Vector2 pos = outHandlePos.Value;

                if (localCursor.x >= pos.x - halfSize
                    && localCursor.x <= pos.x + halfSize
                    && localCursor.y >= pos.y - halfSize
                    && localCursor.y <= pos.y + halfSize)
                {
                    handleDraggedKeyframe = keyframe;
                    handleDraggedInTangent = false;
                    break;
                }
            }
        }

        if (handleDraggedKeyframe != null)
        {
            // Captures the keyframe before any change so OnEndDrag can pair it with the edited
            // state for undo.
            handleDragCommandState = new MovementKeyframeEditedCommandState(handleDraggedKeyframe as MovementKeyframe);
        }
        else
        {
            // A miss goes to the next handler; for a box selection, the pointer-up is also marked
            // to be passed on.
            if (nextPassDownInteractionHandler is UIBoxSelection)
            {
                passViewportClickOnUp = true;
            }

            if (nextPassDownInteractionHandler != null)
            {
                nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.PointerDown, eventData);
            }

        }
        
    }

    /// <summary>
    /// Forwards the pointer-up unless a handle drag has started. A handle that was pressed without
    /// dragging still lets the pointer-up through, even though its pointer-down was kept here.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {

        if (nextPassDownInteractionHandler != null)
        {
            if (nextPassDownInteractionHandler is UIBoxSelection && passViewportClickOnUp)
            {
                nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.PointerUp, eventData);
            }
            else
            {
                if (!dragDidInit)
                {
                    nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.PointerUp, eventData);
                }
            }
        }
    }

    /// <summary>
    /// Marks a handle drag as started only when pointer-down hit a handle; otherwise the drag start
    /// is forwarded.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        passViewportClickOnUp = false;

        if (handleDraggedKeyframe != null)
        {
            dragDidInit = true;
        }
        else
        {
            if (nextPassDownInteractionHandler != null)
            {
                nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.BeginDrag, eventData);
            }
        }
    }

    /// <summary>
    /// Turns the cursor into a playtime and a movement value, and writes their difference from the
    /// keyframe as the chosen tangent. With yMinMax (0, 200), cursor y 150 gives movement 0.75, so
    /// a keyframe at movement 0.5 gets tangent Y 0.25; a cursor 120 ms after a keyframe at 1000 ms
    /// gives tangent X 120.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {

        if (handleDraggedKeyframe != null)
        {

            Vector2 localCursor;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, eventData.position, null, out localCursor);

            long time = timeStampView.GetPlaytimeFromRectTransformPosition(localCursor.x);

            // Movement per local unit; multiplied by the height above yMinMax.x, it maps the
            // cursor to a movement that is not clamped to 0..1.
            float movementRangeInSlider = 1f / (yMinMax.y - yMinMax.x);

            float height = localCursor.y - yMinMax.x;

            float movementForHeight = movementRangeInSlider * height;

            long kfTime = AnimationTimeUtils.FrameToMS(handleDraggedKeyframe.Frame, handleDraggedKeyframe.animationTrack.parentClip.FPS);

            long timeDiff = time - kfTime;
            float moveDiff = movementForHeight - (handleDraggedKeyframe as MovementKeyframe).Movement;

            if (handleDraggedInTangent)
            {

                // An in tangent may not point later than its keyframe, so positive offsets become
                // 0; the out branch below turns negative offsets into 0 the same way.
                if (timeDiff > 0)
                {
                    timeDiff = 0;
                }

                (handleDraggedKeyframe as MovementKeyframe).InTangent = new Point(timeDiff, moveDiff);
                (handleDraggedKeyframe as MovementKeyframe).UpdateTangents(true);
            }
            else
            {

                if (timeDiff < 0)
                {
                    timeDiff = 0;
                }
                (handleDraggedKeyframe as MovementKeyframe).OutTangent = new Point(timeDiff, moveDiff);
                (handleDraggedKeyframe as MovementKeyframe).UpdateTangents(false);
            }

            // Runs on every drag step: listeners are told of the change, then the player re-jogs
            // to the current playtime.
            EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(handleDraggedKeyframe, false));
            AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(true, false);
        }
        else
        {

            if (nextPassDownInteractionHandler != null)
            {
                nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.Drag, eventData);
            }
        }
    }

    /// <summary>
    /// Recaptures the state after editing and registers it with StudioUndo, then clears the drag
    /// fields; recapturing comes first, so the registered state holds the final tangents.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (handleDraggedKeyframe != null)
        {
            handleDragCommandState.Recapture();
            StudioUndo.Instance.RegisterCommandState(handleDragCommandState);
            handleDragCommandState = null;

            handleDraggedKeyframe = null;
            handleDraggedInTangent = false;
        }
        else
        {

            if (nextPassDownInteractionHandler != null)
            {
                nextPassDownInteractionHandler.HandleInteraction(EventTriggerType.EndDrag, eventData);
                passViewportClickOnUp = false;
            }
        }
    }

    #endregion Standard Track Editor Methods

    #region Handle Interactions

    /// <summary>
    /// Same frame-and-movement mapping used for the handle anchors in UpdateAllHandles.
    /// </summary>
    public Vector2 GetKeyframePosition(MovementKeyframe keyframe)
    {
        return new Vector2(graphTrackView.xSpacing * keyframe.Frame, Mathf.Lerp(yMinMax.x, yMinMax.y, keyframe.Movement));
    }

    /// <summary>
    /// ToList returns a new list, so later SetHandles calls do not change it.
    /// </summary>
    public List<JalveVio.Ixdevia.UI.GraphHandleView> GetAllCurrentHandleView()
    {
        return handleViews.Values.ToList();
    }

    #endregion Handle Interactions


    #region Standard Interaction Interface

    /// <summary>
    /// Lets this view sit inside a pass-down chain: the five handled event types go to the matching
    /// method, and any other type is forwarded unchanged.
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

    #endregion Standard Interaction Interface

    /// <summary>
    /// Handle views keyed by keyframe; entries are added or removed only through SetHandles.
    /// </summary>
    Dictionary<BotKeyframe, JalveVio.Ixdevia.UI.GraphHandleView> handleViews = new Dictionary<BotKeyframe, JalveVio.Ixdevia.UI.GraphHandleView>();
}
