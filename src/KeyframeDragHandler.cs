/*
 * Moves the selected keyframes of the current animation clip in time and, in the graph view, in
 * value while the user drags, then records the whole drag as one undo entry. HandleDragStart must
 * run first: it buckets the dragged and unselected keyframes by their frame at drag start,
 * snapshots each dragged keyframe for undo and computes the allowed frame range. Each HandleDrag
 * call applies only the change since the previous call. It takes out unselected keyframes that a
 * dragged keyframe lands on, puts them back once it moves off, and rebalances auto-smooth
 * neighbours. HandleDragEnd folds the snapshots and the still-removed keyframes into one command
 * for the undo system.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Also responds to view events so it knows whether the graph view is active; it is registered only
/// while enabled.
/// </summary>
public class KeyframeDragHandler : MonoBehaviour, IEventResponder
{
    // Singleton
    private static KeyframeDragHandler _instance;
    /// <summary>
    /// Found in the scene on first access and cached; returns null when no instance exists.
    /// </summary>
    public static KeyframeDragHandler Instance { get { if (_instance == null) { _instance = FindObjectOfType<KeyframeDragHandler>(); } return _instance; } }

    /// <summary>
    /// Converts horizontal container positions to frames, both at drag start and on every drag
    /// step.
    /// </summary>
    [SerializeField] private TimeStampView timeStampView = null;
    /// <summary>
    /// Converts vertical container positions to movement values; used only while in the graph view.
    /// </summary>
    [SerializeField] private JalveVio.Ixdevia.UI.AnimationKeyframesView_Graph graphView = null;

    /// <summary>
    /// Dragged keyframes bucketed by the frame they had at drag start. The array is never
    /// re-indexed as they move, so the obscuring checks look a keyframe up by subtracting the
    /// offset from dragStartFrame. Its length is the clip duration plus one, so frames 0 through
    /// durationInFrames are valid indices.
    /// </summary>
    private HashSet<BotKeyframe>[] draggedKeyframes;
    /// <summary>
    /// Other keyframes on the tracks that hold dragged keyframes, also bucketed by frame; keyframes
    /// leave it while obscured and return when restored.
    /// </summary>
    private HashSet<BotKeyframe>[] unselectedKeyframes;
    /// <summary>
    /// Unselected keyframes currently taken out of their track because a dragged keyframe sits on
    /// their frame.
    /// </summary>
    private HashSet<BotKeyframe> obscuredKeyframes;
    /// <summary>
    /// Dragged keyframes grouped by track; its keys are the tracks that get changed events and the
    /// supressRecacheAutoX flag.
    /// </summary>
    private Dictionary<BotAnimationTrack, HashSet<BotKeyframe>> tracksToDraggedFrames;

    /// <summary>
    /// Frame reached at the previous drag step; each time step moves keyframes by the difference
    /// from it, not from the drag start.
    /// </summary>
    private int lastDraggedFrame;
    /// <summary>
    /// Movement value at the previous drag step, so each step applies only the new delta.
    /// </summary>
    private float lastDraggedMovement;
    /// <summary>
    /// Set from view events; value dragging runs only while this is true.
    /// </summary>
    private bool inGraph;

    private int dragStartFrame;
    /// <summary>
    /// Bounds for the clamped mouse frame that keep every dragged keyframe inside 0 to
    /// durationInFrames.
    /// </summary>
    private int minimumTargetFrame;
    private int maximumTargetFrame;

    /// <summary>
    /// Accumulates, per track, every unselected keyframe removed during the drag and not yet
    /// restored, for the undo entry.
    /// </summary>
    private KeyframesRemovedCommandState finalObscuredKeyframesCommand;
    /// <summary>
    /// Movement keyframes that already have an edit state, so each gets exactly one snapshot taken
    /// before its first change.
    /// </summary>
    private HashSet<BotKeyframe> movementKeyframesWithCommandStates;
    private HashSet<MovementKeyframeEditedCommandState> finalEditedMovementKeyframeCommands;
    private HashSet<MediaKeyframeEditedCommandState> finalEditedMediaKeyframeCommands;
    private HashSet<OnOffKeyframeEditedCommandState> finalEditedOnOffKeyframeCommands;
    private HashSet<TriggerKeyframeEditedCommandState> finalEditedTriggerKeyframeCommands;

    private bool lockX;
    /// <summary>
    /// Turning LockX on first clears LockY, so at most one lock is on. In HandleDrag LockX stops
    /// value changes in the graph view, while LockY stops time changes.
    /// </summary>
    public bool LockX { 
        get { return lockX; } 
        set { 
            if (value && LockY) { LockY = false; }
            lockX = value; 
        } 
    }

    private bool lockY;
    /// <summary>
    /// Mirror of LockX: turning this on clears LockX; turning it off leaves LockX alone.
    /// </summary>
    public bool LockY { 
        get { return lockY; } 
        set { 
            if (value && LockX) { LockX = false; }
            lockY = value; 
        }  
    }

    private void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnDisable()
    {
        // Guarded so disabling still completes when no events manager instance is found.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// Only the graph and dope view entry events change state; any other event is ignored.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationViewEnteredGraph)
        {
            inGraph = true;
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredDope)
        {
            inGraph = false;
        }
    }

    /// <summary>
    /// Every call replaces the previous drag's state, and HandleDrag and HandleDragEnd rely on the
    /// sets built here. startFrame anchors the allowed range and the obscuring offsets;
    /// dragMovementOrigin is the value the first movement delta is measured from.
    /// </summary>
    public void HandleDragStart(Vector2 mousePositionInContainer, bool useMousePosForTime, int startFrame, float dragMovementOrigin)
    {
        obscuredKeyframes = new HashSet<BotKeyframe>();
        dragStartFrame = startFrame;

        // Starts empty and collects obscured keyframes over the whole drag.
        finalObscuredKeyframesCommand = new KeyframesRemovedCommandState(new Dictionary<BotAnimationTrack, List<BotKeyframe>>(), new List<KeyframeInsertionNeighbor>(), true);
        movementKeyframesWithCommandStates = new HashSet<BotKeyframe>();
        finalEditedMovementKeyframeCommands = new HashSet<MovementKeyframeEditedCommandState>();
        finalEditedMediaKeyframeCommands = new HashSet<MediaKeyframeEditedCommandState>();
        finalEditedOnOffKeyframeCommands = new HashSet<OnOffKeyframeEditedCommandState>();
        finalEditedTriggerKeyframeCommands = new HashSet<TriggerKeyframeEditedCommandState>();

        List<BotAnimationTrack> invalidAnimationTracks = AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks();

        draggedKeyframes = new HashSet<BotKeyframe>[AnimationManager.Instance.selectedAnimationClip.durationInFrames + 1];
        tracksToDraggedFrames = new Dictionary<BotAnimationTrack, HashSet<BotKeyframe>>();
        foreach (ISelectable kf in StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection)
        {
            // Every entry in the keyframe selection is treated as a BotKeyframe.
            BotKeyframe keyframe = kf as BotKeyframe;

            // Keyframes on invalid tracks are left out entirely: not moved, not snapshotted, and
            // their tracks are not scanned for unselected keyframes.
            if (invalidAnimationTracks.Contains(keyframe.animationTrack))
            {
                continue;
            }

            // A keyframe's frame must lie in 0..durationInFrames to index the bucket array.
            if (draggedKeyframes[keyframe.Frame] == null)
            {
                draggedKeyframes[keyframe.Frame] = new HashSet<BotKeyframe>();
            }
            draggedKeyframes[keyframe.Frame].Add(keyframe);

            if (!tracksToDraggedFrames.ContainsKey(keyframe.animationTrack))
            {
                tracksToDraggedFrames.Add(keyframe.animationTrack, new HashSet<BotKeyframe>());
            }
            tracksToDraggedFrames[keyframe.animationTrack].Add(keyframe);

        }

        unselectedKeyframes = new HashSet<BotKeyframe>[AnimationManager.Instance.selectedAnimationClip.durationInFrames + 1];
        // Only tracks holding a dragged keyframe are scanned, since only their keyframes can be
        // landed on.
        foreach (BotAnimationTrack track in tracksToDraggedFrames.Keys)
        {
            foreach (BotKeyframe kf in track.GetAllKeyframes())
            {
                if (draggedKeyframes[kf.Frame] != null && draggedKeyframes[kf.Frame].Contains(kf))
                {
                    continue;
                }
                if (unselectedKeyframes[kf.Frame] == null)
                {
                    unselectedKeyframes[kf.Frame] = new HashSet<BotKeyframe>();
                }
                unselectedKeyframes[kf.Frame].Add(kf);
            }
        }


        // Each dragged keyframe gets one edit state per keyframe type it matches, taken before
        // anything moves.
        for (int i = 0; i < draggedKeyframes.Length; i++)
        {
            if (draggedKeyframes[i] == null) { continue; }
            foreach (BotKeyframe kf in draggedKeyframes[i])
            {
                // record them all in case they need to be undone
                if (kf is MovementKeyframe)
                {
                    finalEditedMovementKeyframeCommands.Add(new MovementKeyframeEditedCommandState(kf as MovementKeyframe));
                    // Marking it here keeps the rebalance step in HandleDrag from snapshotting it
                    // a second time.
                    movementKeyframesWithCommandStates.Add(kf);
                }
                if (kf is MediaKeyframe)
                {
                    finalEditedMediaKeyframeCommands.Add(new MediaKeyframeEditedCommandState(kf as MediaKeyframe));
                }
                if (kf is OnOffKeyframe)
                {
                    finalEditedOnOffKeyframeCommands.Add(new OnOffKeyframeEditedCommandState(kf as OnOffKeyframe));
                }
                if (kf is TriggerKeyframe)
                {
                    finalEditedTriggerKeyframeCommands.Add(new TriggerKeyframeEditedCommandState(kf as TriggerKeyframe));
                }
            }
        }

        lastDraggedMovement = dragMovementOrigin;

        // With useMousePosForTime the first time step is measured from the frame under the
        // pointer, otherwise from startFrame.
        if (useMousePosForTime)
        {
            lastDraggedFrame = timeStampView.GetFrameFromRectTransformPosition(mousePositionInContainer.x);
        }
        else
        {
            lastDraggedFrame = startFrame;
        }

        // The earliest and latest dragged frames bound how far the drag can go.
        int maximumOverhang = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
        int? minFrame = null;
        int? maxFrame = null;
        for (int i = 0; i < draggedKeyframes.Length; i++)
        {
            if (draggedKeyframes[i] == null) { continue; }
            foreach (BotKeyframe kf in draggedKeyframes[i])
            {
                // Min
                if (!minFrame.HasValue || (kf.Frame < minFrame.Value))
                {
                    minFrame = kf.Frame;
                }
                // Max
                if (!maxFrame.HasValue || (kf.Frame > maxFrame.Value))
                {
                    maxFrame = kf.Frame;
                }
            }
        }
        // Example: a 100-frame clip with dragged keyframes at 10 and 30 and start frame 20 gives a
        // range of 10 to 90. At 10 the keyframe at 10 reaches frame 0; at 90 the one at 30 reaches
        // 100. With no dragged keyframes both extremes fall back to 0.
        minimumTargetFrame = dragStartFrame - (minFrame ?? 0);
        maximumTargetFrame = dragStartFrame + maximumOverhang - (maxFrame ?? 0);
        // Raised on the tracks with dragged keyframes for the drag; HandleDragEnd clears it on the
        // tracks of the current selection.
        foreach (BotAnimationTrack animationTrack in tracksToDraggedFrames.Keys)
        {
            animationTrack.supressRecacheAutoX = true;
        }
    }

    /// <summary>
    /// Called repeatedly between HandleDragStart and HandleDragEnd. Each call applies only the
    /// pointer's change since the previous call, and a value step and a time step can both happen
    /// in one call.
    /// </summary>
    public void HandleDrag(Vector2 mousePositionInContainer)
    {
        bool didDragMovement = false;
        bool didDragTime = false;

        if (inGraph)
        {
            float currentDraggedMovement = graphView.GetMovementFromYPositionInRect(mousePositionInContainer.y);

            float dragMovementChange = currentDraggedMovement - lastDraggedMovement;

            if (!LockX)
            {
                // The delta is applied even when it is tiny; this flag only decides whether change
                // events and a jog follow.
                if (!Mathf.Approximately(lastDraggedMovement, currentDraggedMovement))
                {
                    didDragMovement = true;
                }


                for (int i = 0; i < draggedKeyframes.Length; i++)
                {
                    if (draggedKeyframes[i] == null) { continue; }
                    foreach (BotKeyframe kf in draggedKeyframes[i])
                    {
                        if (kf is MovementKeyframe)
                        {
                            (kf as MovementKeyframe).ModifyMovement(dragMovementChange);
                        }
                    }
                }
                lastDraggedMovement = currentDraggedMovement;
            }
            
        }

        int mouseFrame = timeStampView.GetFrameFromRectTransformPosition(mousePositionInContainer.x);

        // Clamping to the range from HandleDragStart keeps every dragged keyframe on the clip, so
        // the bounds check below should not trigger.
        mouseFrame = Mathf.Clamp(mouseFrame, minimumTargetFrame, maximumTargetFrame);

        if (!LockY && mouseFrame != lastDraggedFrame)
        {
            didDragTime = true;
            // Step relative to the previous call: moving from frame 40 to 43 shifts every dragged
            // keyframe by 3.
            int change = mouseFrame - lastDraggedFrame;
            int durationInFrames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;

            // All keyframes are checked before any moves, so a step is applied wholly or not at
            // all; an early return also leaves lastDraggedFrame unchanged.
            for (int i = 0; i < draggedKeyframes.Length; i++)
            {
                if (draggedKeyframes[i] == null) { continue; }
                foreach (BotKeyframe kf in draggedKeyframes[i])
                {
                    int proposedFrame = kf.Frame + change;
                    if (proposedFrame < 0 || proposedFrame > durationInFrames)
                    {
                        return; // shouldn't happen, but catch just in case. 
                    }
                }
            }

            lastDraggedFrame = mouseFrame;

            // Auto-smooth movement keyframes whose handles need recomputing. This includes the
            // dragged ones and their current neighbours, collected before the move because those
            // neighbours are about to lose a neighbour.
            HashSet<MovementKeyframe> frameToRebalance = new HashSet<MovementKeyframe>();
            for (int i = 0; i < draggedKeyframes.Length; i++)
            {
                if (draggedKeyframes[i] == null) { continue; }
                foreach (BotKeyframe kf in draggedKeyframes[i])
                {
                    if (kf is MovementKeyframe && (kf as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.AutoSmooth)
                    {
                        if (!frameToRebalance.Contains(kf as MovementKeyframe))
                        {
                            frameToRebalance.Add(kf as MovementKeyframe);
                        }
                    }

                    BotKeyframe previousFrame = kf.animationTrack.GetKeyframeBeforeKeyframe(kf);
                    if (previousFrame != null
                        && previousFrame is MovementKeyframe
                        && (previousFrame as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.AutoSmooth
                        && !frameToRebalance.Contains(previousFrame as MovementKeyframe))
                    {
                        frameToRebalance.Add(previousFrame as MovementKeyframe);
                    }

                    BotKeyframe nextFrame = kf.animationTrack.GetKeyframeAfterKeyframe(kf);
                    if (nextFrame != null
                        && nextFrame is MovementKeyframe
                        && (nextFrame as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.AutoSmooth
                        && !frameToRebalance.Contains(nextFrame as MovementKeyframe))
                    {
                        frameToRebalance.Add(nextFrame as MovementKeyframe);
                    }
                }
            }

            // Total offset since the drag start, used to map a current frame back into the
            // start-time buckets of draggedKeyframes.
            int timeChange = mouseFrame - dragStartFrame;

            List<BotKeyframe> unselectedKeyframesInAfectedZone = new List<BotKeyframe>();
            for (int i = 0; i < unselectedKeyframes.Length; i++)
            {
                if (unselectedKeyframes[i] == null) { continue; }
                foreach (BotKeyframe kf in unselectedKeyframes[i])
                {
                    // An unselected keyframe at frame F collides when a dragged keyframe on the
                    // same track started at F minus timeChange. Example: a keyframe dragged from
                    // 10 with timeChange 5 obscures an unselected one at 15.
                    int proposedNewFrame = kf.Frame - timeChange;
                    if (proposedNewFrame < 0 || proposedNewFrame >= draggedKeyframes.Length) { continue; }
                    if (draggedKeyframes[proposedNewFrame] == null) { continue; }
                    foreach (BotKeyframe compareKeyframe in draggedKeyframes[proposedNewFrame])
                    {
                        if (kf.animationTrack == compareKeyframe.animationTrack)
                        {
                            unselectedKeyframesInAfectedZone.Add(kf);
                            break;
                        }
                    }
                }
            }

            if (unselectedKeyframesInAfectedZone.Count > 0)
            {
                // Colliding keyframes are taken out of their tracks before the move, so the
                // dragged ones can take their frames.
                foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> keyData in AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(unselectedKeyframesInAfectedZone))
                {
                    foreach (BotKeyframe kf in keyData.Value)
                    {
                        // Moved from the unselected buckets to obscuredKeyframes so later steps
                        // can consider restoring them.
                        obscuredKeyframes.Add(kf);
                        if (unselectedKeyframes[kf.Frame] != null && unselectedKeyframes[kf.Frame].Contains(kf))
                        {
                            unselectedKeyframes[kf.Frame].Remove(kf);
                        }
                    }

                    keyData.Key.RemoveKeyframes(keyData.Value, false);

                    // Merged without duplicates, so a keyframe obscured more than once during one
                    // drag is recorded once.
                    if (!finalObscuredKeyframesCommand.tracksToKeyframes.ContainsKey(keyData.Key))
                    {
                        finalObscuredKeyframesCommand.tracksToKeyframes.Add(keyData.Key, keyData.Value);
                    }
                    else
                    {
                        foreach (BotKeyframe kf in keyData.Value)
                        {
                            if (!finalObscuredKeyframesCommand.tracksToKeyframes[keyData.Key].Contains(kf))
                            {
                                finalObscuredKeyframesCommand.tracksToKeyframes[keyData.Key].Add(kf);
                            }
                        }
                    }
                }
            }

            HashSet<BotAnimationTrack> changedTracks = new HashSet<BotAnimationTrack>();
            for (int i = 0; i < draggedKeyframes.Length; i++)
            {
                if (draggedKeyframes[i] == null) { continue; }
                foreach (BotKeyframe kf in draggedKeyframes[i])
                {
                    // Moves each dragged keyframe by this step's change; the buckets keep their
                    // start-time index.
                    kf.animationTrack.MoveKeyframe(kf, kf.Frame + change);

                    if (!changedTracks.Contains(kf.animationTrack))
                    {
                        changedTracks.Add(kf.animationTrack);
                    }
                }
            }

            // now we check the keyframes that were holding before, and see if they are safe to return them to their place in the track to place them back in the clip

            Dictionary<BotAnimationTrack, HashSet<BotKeyframe>> unobscuredTracksToKeyframes = new Dictionary<BotAnimationTrack, HashSet<BotKeyframe>>();
            // An obscured keyframe is restored when no dragged keyframe on its track now sits on
            // its frame, including when the mapped frame falls outside the clip.
            foreach (BotKeyframe kf in obscuredKeyframes)
            {
                bool doReturn = false;
                int proposedNewFrame = kf.Frame - timeChange;
                if (proposedNewFrame < 0 || proposedNewFrame >= draggedKeyframes.Length)
                {
                    doReturn = true;
                }
                else if (draggedKeyframes[proposedNewFrame] == null)
                {
                    doReturn = true;
                }
                else
                {
                    bool foundInSet = false;
                    foreach (BotKeyframe compareKeyframe in draggedKeyframes[proposedNewFrame])
                    {
                        if (kf.animationTrack == compareKeyframe.animationTrack)
                        {
                            foundInSet = true;
                            break;
                        }
                    }
                    doReturn = !foundInSet;
                }

                if (doReturn)
                {
                    if (!unobscuredTracksToKeyframes.ContainsKey(kf.animationTrack))
                    {
                        unobscuredTracksToKeyframes.Add(kf.animationTrack, new HashSet<BotKeyframe>());
                    }
                    unobscuredTracksToKeyframes[kf.animationTrack].Add(kf);
                }
            }

            if (unobscuredTracksToKeyframes.Count > 0)
            {
                foreach (KeyValuePair<BotAnimationTrack, HashSet<BotKeyframe>> keyPair in unobscuredTracksToKeyframes)
                {
                    foreach (BotKeyframe kf in keyPair.Value)
                    {
                        obscuredKeyframes.Remove(kf);
                        if (unselectedKeyframes[kf.Frame] == null)
                        {
                            unselectedKeyframes[kf.Frame] = new HashSet<BotKeyframe>();
                        }
                        unselectedKeyframes[kf.Frame].Add(kf);
                    }


                    // Restored keyframes go back into their track and drop out of the removal
                    // command, so undo does not treat them as removed.
                    keyPair.Key.AddKeyframes(keyPair.Value.ToList());

                    if (finalObscuredKeyframesCommand.tracksToKeyframes.ContainsKey(keyPair.Key))
                    {
                        foreach (BotKeyframe kf in keyPair.Value)
                        {
                            if (finalObscuredKeyframesCommand.tracksToKeyframes[keyPair.Key].Contains(kf))
                            {
                                finalObscuredKeyframesCommand.tracksToKeyframes[keyPair.Key].Remove(kf);
                            }
                        }
                    }
                }
            }

            // now we add in the ones whose neighbors changed
            for (int i = 0; i < draggedKeyframes.Length; i++)
            {
                if (draggedKeyframes[i] == null) { continue; }
                foreach (BotKeyframe kf in draggedKeyframes[i])
                {
                    // Neighbours are read again after the move and restore, so auto-smooth
                    // keyframes that gained a dragged neighbour are rebalanced too.
                    BotKeyframe previousFrame = kf.animationTrack.GetKeyframeBeforeKeyframe(kf);
                    if (previousFrame != null
                        && previousFrame is MovementKeyframe
                        && (previousFrame as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.AutoSmooth
                        && !frameToRebalance.Contains(previousFrame as MovementKeyframe))
                    {
                        frameToRebalance.Add(previousFrame as MovementKeyframe);
                    }

                    BotKeyframe nextFrame = kf.animationTrack.GetKeyframeAfterKeyframe(kf);
                    if (nextFrame != null
                        && nextFrame is MovementKeyframe
                        && (nextFrame as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.AutoSmooth
                        && !frameToRebalance.Contains(nextFrame as MovementKeyframe))
                    {
                        frameToRebalance.Add(nextFrame as MovementKeyframe);
                    }
                }
            }

            foreach (MovementKeyframe kf in frameToRebalance)
            {
                // Rebalancing happens after all moves and restores, so the auto handles see the
                // final neighbours. A keyframe gets an edit state the first time it is changed,
                // before its handles shift, which lets undo revert them.
                if (!movementKeyframesWithCommandStates.Contains(kf))
                {
                    finalEditedMovementKeyframeCommands.Add(new MovementKeyframeEditedCommandState(kf));
                    movementKeyframesWithCommandStates.Add(kf);
                }
                kf.ReballanceAutoBezier(false);
            }

            // One changed event per track with dragged keyframes, carrying that track's dragged
            // set.
            foreach (KeyValuePair<BotAnimationTrack, HashSet<BotKeyframe>> keyPair in tracksToDraggedFrames)
            {
                HashSet<BotKeyframe> updatedDraggedSet = keyPair.Value;
                // gotta re-build the list of dragged frames so we can modify the collection as we enumerate it
                foreach (BotKeyframe kf in updatedDraggedSet.ToArray())
                {
                    if (kf.animationTrack == keyPair.Key && !updatedDraggedSet.Contains(kf))
                    {
                        updatedDraggedSet.Add(kf);
                    }
                }

                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(keyPair.Key, updatedDraggedSet.ToList(), true));
            }

            // Jogs playback to the current time so the preview shows the moved keyframes.
            AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(true, false);
        }
        else if (didDragMovement)
        {
            // In a value-only step nothing moves in time, so no keyframe is obscured or rebalanced
            // and only change events go out.
            foreach (KeyValuePair<BotAnimationTrack, HashSet<BotKeyframe>> keyPair in tracksToDraggedFrames)
            {
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(keyPair.Key, keyPair.Value.ToList(), false));
            }
        }

        if (didDragMovement || didDragTime)
        {
            AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(true, false);
        }
    }

    /// <summary>
    /// Finishes the drag. Each kept edit state is recaptured once all changes are done, then the
    /// edits and the removal command are registered as one undo entry named Keyframe Edited. Relies
    /// on HandleDragStart having built the sets.
    /// </summary>
    public void HandleDragEnd()
    {
        foreach (MediaKeyframeEditedCommandState kf in finalEditedMediaKeyframeCommands)
        {
            kf.Recapture();
        }

        List<MovementKeyframeEditedCommandState> removed = new List<MovementKeyframeEditedCommandState>();
        foreach (MovementKeyframeEditedCommandState kf in finalEditedMovementKeyframeCommands)
        {
            // A movement keyframe still obscured at the end is covered by the removal command, so
            // its edit state is dropped. The drops happen after the loop because the set cannot
            // change while it is enumerated.
            if (finalObscuredKeyframesCommand.ContainsKeyframe(kf.keyframe))
            {
                // this keyframe is actually in the sense "removed" so we don't want to include a redundant edited command
                removed.Add(kf);
            }
            else
            {
                kf.Recapture();
            }
        }
        foreach (var rkf in removed)
        {
            finalEditedMovementKeyframeCommands.Remove(rkf);
        }

        foreach (OnOffKeyframeEditedCommandState kf in finalEditedOnOffKeyframeCommands)
        {
            kf.Recapture();
        }

        foreach (TriggerKeyframeEditedCommandState kf in finalEditedTriggerKeyframeCommands)
        {
            kf.Recapture();
        }

        // Combine removeds with edits
        List<ICommandState> commands = new List<ICommandState>();
        commands.AddRange(finalEditedMediaKeyframeCommands);
        commands.AddRange(finalEditedMovementKeyframeCommands);
        commands.AddRange(finalEditedOnOffKeyframeCommands);
        commands.AddRange(finalEditedTriggerKeyframeCommands);
        finalObscuredKeyframesCommand.strictReferenceEquality = true;
        // The removal command goes last in the list, after every edit state.
        commands.Add(finalObscuredKeyframesCommand);

        StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(commands, "Keyframe Edited"));


        // Collects the tracks of the current selection so their auto recache flag can be cleared.
        List<BotKeyframe> selectionSet = new List<BotKeyframe>();
        foreach (ISelectable kf in StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection)
        {
            selectionSet.Add(kf as BotKeyframe);
        }

        List<BotAnimationTrack> animationTracksToUpdate = new List<BotAnimationTrack>();
        foreach (BotKeyframe kf in selectionSet)
        { 
            if (!animationTracksToUpdate.Contains(kf.animationTrack))
            {
                animationTracksToUpdate.Add(kf.animationTrack);
            }
        }

        foreach (BotAnimationTrack animationTrack in animationTracksToUpdate)
        {
            animationTrack.supressRecacheAutoX = false;
        }
    }
}
