/*
 * Shows and changes the handle type of the selected movement keyframes. UpdateSelectionState reads
 * the keyframe selection, decides whether the selected frames share a compatible handle type, and
 * sets four toggles and a sliding highlight to match. It runs at Configure, on every selection
 * change, after each change made here, and after undo or redo of a handle type change. The click
 * handlers funnel into ChangeSelectedKeyframeHandleType, which snapshots old types and tangents,
 * converts tangents when leaving a linear type, applies the new type, notifies each affected track
 * and registers one undo command. The linear button opens a submenu of three linear variants,
 * which closes on a choice or on a left click outside it.
 */
using System.Collections.Generic;
using DG.Tweening;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;

public class AnimationKeyframeHandleSelector : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private RectTransform selection;

    [SerializeField]
    private CanvasGroup selectionCanvasGroup;

    [SerializeField]
    private JalveVioToggle autoSmoothToggle;

    [SerializeField]
    private JalveVioToggle freeSmoothToggle;

    [SerializeField]
    private JalveVioToggle brokenToggle;

    [SerializeField]
    private JalveVioToggle linearToggle;

    [SerializeField]
    private GameObject linearTypeSelection;



    public void Configure()
    {

        // The subscription comes before the first refresh, so the toggles reflect the current
        // selection immediately; the linear submenu starts hidden.
        StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged += OnSelectionChanged;
        UpdateSelectionState();

        linearTypeSelection.SetActive(false);
        EventsManager.Instance.RegisterResponder(this);
    }

    public void OnDestroy()
    {
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= OnSelectionChanged;
        }

        if(EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    private void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        UpdateSelectionState();
    }

    private void UpdateSelectionState()
    {
        // Selected items that are not MovementKeyframe are ignored here, both for the mixed test
        // and for the empty check.
        List<MovementKeyframe> keyframes = new List<MovementKeyframe>();
        foreach (ISelectable selectable in StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection)
        {
            if (selectable is MovementKeyframe)
            {
                keyframes.Add(selectable as MovementKeyframe);
            }
        }

        bool mixed = false;
        // state holds the first frame's type, and each later frame is compared only against it.
        // Traces: [AutoSmooth, FreeSmooth] is mixed; [LinearIn, LinearOut] is not, and shows as
        // linear; [LinearIn, AutoSmooth] is not mixed and shows as linear, because after a linear
        // first frame only Broken or FreeSmooth count as mixing; [AutoSmooth, LinearIn] is mixed.
        MovementKeyframe.KeyframeHandleType? state = null;
        foreach (MovementKeyframe frame in keyframes)
        {
            if (state == null)
            {
                state = frame.HandleType;
            }
            else 
            {
                var currentType = frame.HandleType;
                if (currentType != state)
                {
                    if (state == MovementKeyframe.KeyframeHandleType.Broken ||
                        state == MovementKeyframe.KeyframeHandleType.FreeSmooth ||  
                        state == MovementKeyframe.KeyframeHandleType.AutoSmooth)
                    {
                        mixed = true;
                        break;
                    }
                    else if (state == MovementKeyframe.KeyframeHandleType.LinearIn ||
                        state == MovementKeyframe.KeyframeHandleType.LinearOut ||
                        state == MovementKeyframe.KeyframeHandleType.LinearBoth)
                    {
                        if(frame.HandleType == MovementKeyframe.KeyframeHandleType.Broken ||
                            frame.HandleType == MovementKeyframe.KeyframeHandleType.FreeSmooth)
                        {
                            mixed = true;
                            break;
                        }
                    }
                }
            }
        }

        // With a mixed or empty selection the highlight fades out and all four toggles are
        // cleared.
        if (mixed || keyframes.Count == 0)
        {
            this.selectionCanvasGroup.DOFade(0f, .25f);
            autoSmoothToggle.SetState(false, true);
            freeSmoothToggle.SetState(false, true);
            brokenToggle.SetState(false, true);
            linearToggle.SetState(false, true);
        }
        else
        {
            // If no case below matches, the highlight stays at its current position.
            Vector2 newSelectionPos = selection.anchoredPosition;
            if (state != null)
            {
                // All three linear variants light the single linear toggle; which variant is
                // active is not shown.
                switch (state)
                {
                    case MovementKeyframe.KeyframeHandleType.AutoSmooth:
                        autoSmoothToggle.SetState(true, true);
                        freeSmoothToggle.SetState(false, true);
                        brokenToggle.SetState(false, true);
                        linearToggle.SetState(false, true);
                        newSelectionPos = ((RectTransform)autoSmoothToggle.transform).anchoredPosition;
                        break;
                    case MovementKeyframe.KeyframeHandleType.FreeSmooth:
                        autoSmoothToggle.SetState(false, true);
                        freeSmoothToggle.SetState(true, true);
                        brokenToggle.SetState(false, true);
                        linearToggle.SetState(false, true);
                        newSelectionPos = ((RectTransform)freeSmoothToggle.transform).anchoredPosition;
                        break;
                    case MovementKeyframe.KeyframeHandleType.Broken:
                        autoSmoothToggle.SetState(false, true);
                        freeSmoothToggle.SetState(false, true);
                        brokenToggle.SetState(true, true);
                        linearToggle.SetState(false, true);
                        newSelectionPos = ((RectTransform)brokenToggle.transform).anchoredPosition;
                        break;
                    case MovementKeyframe.KeyframeHandleType.LinearIn:
                    case MovementKeyframe.KeyframeHandleType.LinearOut:
                    case MovementKeyframe.KeyframeHandleType.LinearBoth:
                        autoSmoothToggle.SetState(false, true);
                        freeSmoothToggle.SetState(false, true);
                        brokenToggle.SetState(false, true);
                        linearToggle.SetState(true, true);
                        newSelectionPos = ((RectTransform)linearToggle.transform).anchoredPosition;
                        break;
                    default:
                        break;
                }
            }

            // When the highlight is fully hidden it snaps into place, so it doesn't slide from a
            // stale spot while fading in; otherwise it moves over 0.25 s.
            if (Mathf.Approximately(this.selectionCanvasGroup.alpha, 0f))
            {
                this.selection.anchoredPosition = newSelectionPos;
            }
            else
            {
                selection.DOAnchorPos(newSelectionPos, .25f).SetEase(Ease.InOutCubic);
            }
            this.selectionCanvasGroup.DOFade(1f, 0.25f);
        }
    }

    private void ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType handleType, bool forceReset = false)
    {
        List<MovementKeyframe> selectedFrames = new List<MovementKeyframe>();
        foreach (ISelectable selectable in StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection)
        {
            if (selectable is MovementKeyframe)
            {
                selectedFrames.Add(selectable as MovementKeyframe);
            }
        }
        // Old handle types and tangents are captured before any frame changes, for the undo
        // command; each tangent list holds [in, out].
        Dictionary<MovementKeyframe, List<CalveVan.Point>> oldKeyframesTangents = new Dictionary<MovementKeyframe, List<CalveVan.Point>>();
        Dictionary<MovementKeyframe, MovementKeyframe.KeyframeHandleType> oldHandleTypes = new Dictionary<MovementKeyframe, MovementKeyframe.KeyframeHandleType>();
        foreach (MovementKeyframe frame in selectedFrames)
        {
            oldKeyframesTangents.Add(frame, new List<CalveVan.Point> { frame.InTangent, frame.OutTangent });
            oldHandleTypes.Add(frame, frame.HandleType);
        }

        foreach (MovementKeyframe frame in selectedFrames)
        {
            // A forced reset flattens both tangents to zero height at a quarter of the gap to the
            // neighbouring keyframe on each side.
            if (forceReset)
            {
                frame.desiredOutXPercentForAutoBezier = 0.25f;
                // Only the X of the conversion point is kept. That X equals a quarter of the time
                // gap only when the neighbour has the same movement; a steeper slope shortens it.
                frame.InTangent = new CalveVan.Point(GetPostHandleResetConversionPoint(frame, true).X, 0);
                frame.desiredInXPercentForAutoBezier = 0.25f;
                frame.OutTangent = new CalveVan.Point(GetPostHandleResetConversionPoint(frame, false).X, 0);
            }
            else if (!HandleTypeIsLinear(handleType))
            {
                //if we are moving to a non-linear type from a linear type, we want to adjust the tangent before switching to avoid breaking tangent length.
                //tangents are always linear until a later step, so this will maintain the same time percentage.
                if (frame.HandleType == MovementKeyframe.KeyframeHandleType.LinearIn)
                {
                    frame.desiredInXPercentForAutoBezier = 0.25f;
                    frame.InTangent = GetPostHandleResetConversionPoint(frame, true);
                }
                if (frame.HandleType == MovementKeyframe.KeyframeHandleType.LinearOut)
                {
                    frame.desiredOutXPercentForAutoBezier = 0.25f;
                    frame.OutTangent = GetPostHandleResetConversionPoint(frame, false);
                }
                // LinearIn converts only the in tangent and LinearOut only the out tangent, and
                // LinearBoth converts both.
                if (frame.HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth)
                {
                    frame.desiredOutXPercentForAutoBezier = 0.25f;
                    frame.InTangent = GetPostHandleResetConversionPoint(frame, true);
                    frame.desiredInXPercentForAutoBezier = 0.25f;
                    frame.OutTangent = GetPostHandleResetConversionPoint(frame, false);
                }
            }

            // The type is assigned only after the conversion above, which reads the frame's
            // previous type.
            frame.HandleType = handleType;

            // Non-linear types also cache the desired X and rebalance the auto bezier; every type
            // then gets UpdateTangents.
            if (!HandleTypeIsLinear(handleType))
            {
                frame.CacheDesiredXForAutoBezier();
                frame.ReballanceAutoBezier(true);
            }

            frame.UpdateTangents(true);
        }

        // Frames are copied into a BotKeyframe list for GetTracksForKeyframes, and each affected
        // track gets one UIEvent_AnimationKeyframesChanged with its own frames.
        List<BotKeyframe> keyframesForTracks = new List<BotKeyframe>();
        foreach (MovementKeyframe frame in selectedFrames)
        {
            keyframesForTracks.Add(frame);
        }

        Dictionary<BotAnimationTrack, List<BotKeyframe>> tracks = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(keyframesForTracks);
        foreach (BotAnimationTrack track in tracks.Keys)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(track, tracks[track], false));
        }

        // The toggles are refreshed before the handle-type event goes out.
        UpdateSelectionState();
        EventsManager.Instance.SendEvent(new UIEvent_KeyframesHandleTypeChanged(selectedFrames));


        // New tangents are read only after every update and event, so the undo command stores the
        // final values.
        Dictionary<MovementKeyframe, List<CalveVan.Point>> newKeyframesTangents = new Dictionary<MovementKeyframe, List<CalveVan.Point>>();
        foreach (MovementKeyframe frame in selectedFrames)
        {
            newKeyframesTangents.Add(frame, new List<CalveVan.Point> { frame.InTangent, frame.OutTangent });
        }

        // The whole batch is registered as one undo step.
        StudioUndo.Instance.RegisterCommandState(new KeyframeHandleTypeChangedCommandState(selectedFrames, oldHandleTypes, handleType, oldKeyframesTangents, newKeyframesTangents));
    }

    private CalveVan.Point GetPostHandleResetConversionPoint(MovementKeyframe keyframe, bool inTangent)
    {
        // The in tangent is measured against the previous keyframe and the out tangent against the
        // next.
        BotKeyframe otherKeyframe = inTangent ? keyframe.animationTrack.GetKeyframeBeforeKeyframe(keyframe) : keyframe.animationTrack.GetKeyframeAfterKeyframe(keyframe);
        if (otherKeyframe == null)
        {
            // With no neighbour the result is a fixed 1000 time offset, negative for the in side,
            // at zero height.
            return new CalveVan.Point(inTangent ? -1000 : 1000, 0);
        }
        MovementKeyframe movementOtherKeyframe = otherKeyframe as MovementKeyframe;

        //when repositioning from linear to autosmooth, we first slot the tangent in as if it is still linear
        long posMS_keyframe = AnimationTimeUtils.FrameToMS(keyframe.Frame, keyframe.animationTrack.parentClip.FPS);
        long posMS_otherKeyframe = AnimationTimeUtils.FrameToMS(movementOtherKeyframe.Frame, movementOtherKeyframe.animationTrack.parentClip.FPS);

        // posDiff is the slope in movement per millisecond. Dividing a quarter of the time gap by
        // sqrt(1 + slope²) makes the tangent vector a quarter of the gap long along the straight
        // line. For a gap of 1000 ms and a movement change of 0, the result is (250, 0). For a
        // movement change of 1000, the slope is 1 and timeTan is 250/√2 ≈ 176.8, which gives (176,
        // 176.8).
        double posDiff = (double)(movementOtherKeyframe.Movement - keyframe.Movement) / (double)(posMS_otherKeyframe - posMS_keyframe);
        double timeTan = (Mathf.Abs(posMS_otherKeyframe - posMS_keyframe) * .25) / System.Math.Sqrt((1 + (posDiff * posDiff)));
        if (inTangent)
        {
            // Negating the time also negates posTan below, so the in tangent points back toward
            // the previous keyframe along the same line.
            timeTan *= -1;
        }
        double posTan = posDiff * timeTan;

        // The cast to long truncates the time toward zero.
        return new CalveVan.Point((long)timeTan, (float)posTan);
    }

    public void HandleSmoothClick()
    {
        // The smooth button maps to FreeSmooth, while the reset button below uses AutoSmooth with
        // a forced reset.
        ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.FreeSmooth);
    }

    public void HandleBrokenClick()
    {
        ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.Broken);
    }

    public void HandleResetKFHandleClick()
    {
        ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.AutoSmooth, true);
    }

    public void HandleLinearClick()
    {
        // The linear toggle is cleared until a variant is chosen, and the pointer is assumed to be
        // outside the submenu until OnTypeMouseEnter fires.
        linearTypeSelection.SetActive(true);
        linearToggle.SetState(false, false);
        linearTypeShown = true;
        linearTypeMouseIn = false;
    }

    public void HandleAutoClick()
    {
        ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.AutoSmooth);
    }

    /// <summary>
    /// These flags let Update close the submenu on a click outside it; they are kept current by the
    /// enter and exit handlers.
    /// </summary>
    private bool linearTypeShown = false;
    private bool linearTypeMouseIn = false;
    public void HandleLinearTypeClick(int type)
    {
        linearTypeSelection.SetActive(false);
        linearTypeShown = false;
        // 0, 1 and 2 map to LinearIn, LinearOut and LinearBoth; any other value closes the submenu
        // without changing anything.
        switch (type)
        {
            case 0:
                ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.LinearIn);
                break;
            case 1:
                ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.LinearOut);
                break;
            case 2:
                ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.LinearBoth);
                break;
            default:
                break;
        }
    }

    public void OnTypeMouseExit()
    {
        linearTypeMouseIn = false;
    }

    public void OnTypeMouseEnter()
    {
        linearTypeMouseIn = true;
    }

    public void Update()
    {
        // A left-button press while the submenu is open and the pointer is not over it closes the
        // submenu without applying a type.
        if(Input.GetMouseButtonDown(0) && linearTypeShown && !linearTypeMouseIn)
        {
            linearTypeSelection.SetActive(false);
            linearTypeShown = false;
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Refreshes after undo or redo of a handle type change; newly added ones are skipped.
        if(baseEvent is UIEvent_UndoStackChanged undoStackChanged && 
            StudioUndo.CommandStateIsOrContainsType<KeyframeHandleTypeChangedCommandState>(undoStackChanged.commandState) &&
            undoStackChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
        {
            // The toggles are refreshed first, then tracks are notified so their keyframe views
            // redraw with the restored tangents.
            UpdateSelectionState();

            // The list is built up across every command state found, and the track lookup and
            // events run after each one.
            List<BotKeyframe> keyframesForTracks = new List<BotKeyframe>();
            foreach (KeyframeHandleTypeChangedCommandState commandState in StudioUndo.GetCommandStates<KeyframeHandleTypeChangedCommandState>(undoStackChanged.commandState))
            {
                foreach (MovementKeyframe frame in commandState.keyframes)
                {
                    keyframesForTracks.Add(frame);
                }
                Dictionary<BotAnimationTrack, List<BotKeyframe>> tracks = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(keyframesForTracks);
                foreach (BotAnimationTrack track in tracks.Keys)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(track, tracks[track], false));
                }
            }

        }
    }

    private bool HandleTypeIsLinear(MovementKeyframe.KeyframeHandleType handleType)
    {
        // Only the three linear variants count; AutoSmooth, FreeSmooth and Broken are non-linear.
        return handleType == MovementKeyframe.KeyframeHandleType.LinearBoth ||
            handleType == MovementKeyframe.KeyframeHandleType.LinearIn ||
            handleType == MovementKeyframe.KeyframeHandleType.LinearOut;
    }
}
