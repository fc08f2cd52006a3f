/*
 * Drives a small axis-lock control for keyframe dragging. Two toggles write KeyframeDragHandler's
 * LockX and LockY, and a highlight fades in over the active one. A third toggle mirrors and flips
 * the keyframes view's viewport click lock. That toggle can only be used while the current
 * animation track selection holds a graphable track. Configure must run first: it resets the
 * toggles, hides the highlight, subscribes to track selection changes and registers for events,
 * and OnDestroy undoes both subscriptions.
 */
using System.Collections.Generic;
using DG.Tweening;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;

public class AnimationKeyframeAxisDragLockSelector : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private RectTransform selection;

    [SerializeField]
    private CanvasGroup selectionCanvasGroup;

    [SerializeField]
    private JalveVioToggle lockXToggle;

    [SerializeField]
    private JalveVioToggle lockYToggle;

    [SerializeField]
    private JalveVioToggle lockSelectionToggle;

    [SerializeField]
    private CanvasGroup lockSelectionCanvasGroup;

    [SerializeField]
    private AnimationKeyframesView keyframesViewToLock;

    public void Configure()
    {
        // Both axis toggles start off and the highlight starts fully transparent, so the first
        // lock click fades it in from nothing.
        lockXToggle.SetState(false, false);
        lockYToggle.SetState(false, false);

        selectionCanvasGroup.alpha = 0;
        StudioSelectionManager.Instance.AnimationTrackSelectionSet.onSelectionChanged += OnTrackSelectionChanged;

        // The toggle's shown state is copied from the view's current lock rather than assumed,
        // since the view may already be locked.
        lockSelectionCanvasGroup.interactable = GraphableTrackSelected(); ;
        lockSelectionToggle.SetState(keyframesViewToLock.viewportClickLocked, false);
        EventsManager.Instance.RegisterResponder(this);
    }

    public void OnDestroy()
    {
        // The singletons may already be gone during teardown, so each unsubscribe is guarded.
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.onSelectionChanged -= OnTrackSelectionChanged;
        }
        if(EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
        
    }

    public void HandleXClick(bool on)
    {
        // The lock is written to the shared drag handler first, then the UI catches up.
        KeyframeDragHandler.Instance.LockX = on;
        if (on)
        {
            if (lockYToggle.isOn)
            {
                // Turning X on clears the Y toggle, so through this control only one axis is
                // locked at a time.
                lockYToggle.SetState(false, true);
            }
            // The highlight fades in over 0.25 s while sliding to the X toggle's anchored
            // position.
            selectionCanvasGroup.DOFade(1, .25f);
            selection.DOAnchorPos(((RectTransform)lockXToggle.transform).anchoredPosition, .25f).SetEase(Ease.InOutCubic);
        }
        else
        {
            // Turning off only fades the highlight; its position is left where it was.
            selectionCanvasGroup.DOFade(0, .25f);
        }
    }
    public void HandleYClick(bool on)
    {
        // Mirror of HandleXClick with the axes swapped.
        KeyframeDragHandler.Instance.LockY = on;
        if (on)
        {
            if (lockXToggle.isOn)
            {
                lockXToggle.SetState(false, true);
            }
            selectionCanvasGroup.DOFade(1, .25f);
            selection.DOAnchorPos(((RectTransform)lockYToggle.transform).anchoredPosition, .25f).SetEase(Ease.InOutCubic);
        }
        else
        {
            selectionCanvasGroup.DOFade(0, .25f);
        }
    }
    public void HandleLockSelectionClicked()
    {
        // Only the view's lock is flipped here; the toggle is re-synced from the view on
        // UIEvent_AnimationViewEnteredGraph.
        keyframesViewToLock.LockViewportClick(!keyframesViewToLock.viewportClickLocked);
    }

    private void OnTrackSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        lockSelectionCanvasGroup.interactable = GraphableTrackSelected();
    }

    private bool GraphableTrackSelected()
    {
        // Each selected item is cast to BotAnimationTrack, and the loop stops at the first
        // graphable one; an empty selection returns false.
        foreach (BotAnimationTrack track in StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection)
        {
            if (track.IsGraphable())
            {
                return true;
            }
        }
        return false;
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // A newly selected clip can change which tracks are selected, so interactability is
        // re-evaluated.
        if(baseEvent is UIEvent_BotAnimationClipSelected)
        {  
            lockSelectionCanvasGroup.interactable = GraphableTrackSelected();
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredGraph)
        {
            lockSelectionToggle.SetState(keyframesViewToLock.viewportClickLocked, false);
        }
    }
}
