/*
 * Copies the keyframes selected in the studio and pastes clones of them so that the earliest
 * copied keyframe lands on the current playhead frame, recording the whole paste as one undo step.
 * CopySelectedFrames stores references to the selected keyframes, and cloning happens only at
 * paste time, so a paste uses their values at that moment. PasteCopiedFrames groups the copied
 * keyframes by track and picks target tracks either from the track selection or from the selected
 * clip. It then hands each track's keyframes to AddKeyframesToTrack and merges the returned
 * PasteResult values into one. From the merged result it builds track-added, keyframe-edited and
 * keyframes-added command states, and it selects every created and overwritten keyframe.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class AnimationCopyPaste
{
    /// <summary>
    /// Holds references to the copied keyframes, not clones. The list is replaced on each copy made
    /// with a nonempty selection and kept across pastes, so the same set can be pasted again and
    /// again.
    /// </summary>
    public List<BotKeyframe> copiedKeyframes = new List<BotKeyframe>();

    public void CopySelectedFrames()
    {
        // An empty selection leaves the previous copy in place instead of clearing it.
        if (StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection.Count > 0)
        {
            copiedKeyframes = new List<BotKeyframe>();
            foreach (var selectable in StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection)
            {
                // Keyframes whose track has no animatable are skipped, because pasting needs the
                // animatable to match or create target tracks.
                if ((selectable as BotKeyframe).animationTrack.animatable != null)
                {
                    copiedKeyframes.Add(selectable as BotKeyframe);
                }
            }
        }
    }

    public void PasteCopiedFrames()
    {
        // Nothing was copied, so there is nothing to paste or undo.
        if (copiedKeyframes.Count == 0)
        {
            return;
        }

        // Groups the copied keyframes by their track; the clip of the first keyframe's track does
        // the grouping for all of them.
        Dictionary<BotAnimationTrack, List<BotKeyframe>> copiedTracksDictionary = copiedKeyframes[0].animationTrack.parentClip.GetTracksForKeyframes(copiedKeyframes);


        List<BotAnimationTrack> tracksSelectedForPasteTarget = new List<BotAnimationTrack>();
        // Selected tracks that have an animatable become explicit paste targets. When there are
        // none, pasting falls back to matching tracks in the selected clip.
        foreach (var selectable in StudioSelectionManager.Instance.AnimationTrackSelectionSet.CurrentSelection)
        {
            if ((selectable as BotAnimationTrack).animatable != null)
            {
                tracksSelectedForPasteTarget.Add(selectable as BotAnimationTrack);
            }
        }

        PasteResult pasteResult = null;

        // Stays set only if every copied track is a movement subtrack of one and the same
        // dimensional track. Any other kind of track, or a second parent, clears it and stops the
        // scan. Example: two subtracks of one dimensional track keep it, while a subtrack plus a
        // plain track clears it.
        DimensionalAnimationTrack copiedDimensionalTrack = null;
        foreach (var track in copiedTracksDictionary.Keys)
        {
            if (track is MovementAnimationTrack && (track as MovementAnimationTrack).parentDimensionalTrack != null)
            {
                if (copiedDimensionalTrack == null)
                {
                    copiedDimensionalTrack = (track as MovementAnimationTrack).parentDimensionalTrack;
                }
                else
                {
                    if ((track as MovementAnimationTrack).parentDimensionalTrack == copiedDimensionalTrack)
                    {
                        continue;
                    }
                    else
                    {
                        copiedDimensionalTrack = null;
                        break;
                    }
                }
            }
            else
            {
                copiedDimensionalTrack = null;
                break;
            }
        }

        if (tracksSelectedForPasteTarget.Count > 0)
        {
            // Selected targets are used only when the copy is a single track or subtracks of one
            // dimensional track. A copy spanning unrelated tracks ignores the selection and takes
            // the matching path further down.
            if (copiedTracksDictionary.Count == 1 || copiedDimensionalTrack != null)
            {
                // Checked first, so a copy from a single subtrack is pasted by subtrack index
                // rather than onto the whole selected track.
                if (copiedDimensionalTrack != null)
                {
                    foreach (var animationTrack in tracksSelectedForPasteTarget)
                    {
                        // Targets match by animatable type, not instance, so one copy can be
                        // pasted onto every selected track of the same kind. Targets that don't
                        // match are skipped.
                        if (animationTrack.animatable.GetType() == copiedDimensionalTrack.animatable.GetType())
                        {
                            foreach (var track in copiedTracksDictionary.Keys)
                            {
                                // Each copied subtrack maps to the subtrack at the same index in
                                // the target; for example, keyframes from index 1 go to the
                                // target's index 1. A missing index falls back to 0.
                                int trackIndex = (track as MovementAnimationTrack).parentDimensionalTrack.GetIndexForInternalTrack(track as MovementAnimationTrack).GetValueOrDefault();
                                MovementAnimationTrack subTrack = (animationTrack as DimensionalAnimationTrack).GetInternalTrackFromIndex(trackIndex);

                                PasteResult tempResult = AddKeyframesToTrack(subTrack, copiedTracksDictionary[track]);
                                if (pasteResult == null)
                                {
                                    // The first result becomes the accumulator, and later results
                                    // are appended into its lists.
                                    pasteResult = tempResult;
                                }
                                else
                                {
                                    pasteResult.MergeWithAnotherPasteResult(tempResult);
                                }
                            }
                        }
                    }
                }
                else if (copiedTracksDictionary.Count == 1)
                {
                    BotAnimationTrack copiedTrack = null;

                    // Reads the dictionary's only entry.
                    foreach (var track in copiedTracksDictionary.Keys)
                    {
                        copiedTrack = track;
                        break;
                    }

                    foreach (var animationTrack in tracksSelectedForPasteTarget)
                    {
                        if (animationTrack.animatable.GetType() == copiedTrack.animatable.GetType())
                        {
                            PasteResult tempResult = AddKeyframesToTrack(animationTrack, copiedTracksDictionary[copiedTrack]);
                            if (pasteResult == null)
                            {
                                pasteResult = tempResult;
                            }
                            else
                            {
                                pasteResult.MergeWithAnotherPasteResult(tempResult);
                            }
                        }
                    }
                }

                // No selected target matched the copied type, so nothing changed and no undo step
                // is registered.
                if (pasteResult == null)
                {
                    return;
                }
            }
            else
            {
                foreach (var track in copiedTracksDictionary.Keys)
                {
                    // Each copied track goes into the track for the same animatable in the
                    // selected clip, and that track is created if it is missing.
                    PasteResult tempResult = PasteIntoEquivilentOrCreate(track, AnimationManager.Instance.selectedAnimationClip.animationTracks, copiedTracksDictionary[track]);
                    if (pasteResult == null)
                    {
                        pasteResult = tempResult;
                    }
                    else
                    {
                        pasteResult.MergeWithAnotherPasteResult(tempResult);
                    }
                }
            }
        }
        else
        {
            // With no selected targets, every copied track takes the same matching path.
            foreach (var track in copiedTracksDictionary.Keys)
            {
                PasteResult tempResult = PasteIntoEquivilentOrCreate(track, AnimationManager.Instance.selectedAnimationClip.animationTracks, copiedTracksDictionary[track]);
                if (pasteResult == null)
                {
                    pasteResult = tempResult;
                }
                else
                {
                    pasteResult.MergeWithAnotherPasteResult(tempResult);
                }
            }
        }

        List<ICommandState> commandStates = new List<ICommandState>();

        // Track-added states are listed before the keyframe states that touch those tracks.
        foreach (var track in pasteResult.createdAnimationTracks)
        {
            commandStates.Add(new AnimationTrackAddedCommandState(track));
        }

        commandStates.AddRange(pasteResult.modifedCommandStates);

        // Regroups the created keyframes by the track they now belong to, which for dimensional
        // pastes is the subtrack, into the per-track map that KeyframesAddedCommandState takes.
        Dictionary<BotAnimationTrack, List<BotKeyframe>> trackCreatedKeyframes = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
        foreach (var keyframe in pasteResult.createdKeyframes)
        {
            if (!trackCreatedKeyframes.ContainsKey(keyframe.animationTrack))
            {
                trackCreatedKeyframes.Add(keyframe.animationTrack, new List<BotKeyframe>());
            }
            trackCreatedKeyframes[keyframe.animationTrack].Add(keyframe);
        }

        commandStates.Add(new KeyframesAddedCommandState(trackCreatedKeyframes, pasteResult.insertNeighbors));
        // The pasted keyframes, both new and overwritten, become the new keyframe selection.
        List<ISelectable> allCreatedAndEditedKeyframes = new List<ISelectable>();
        foreach (var keyframe in pasteResult.createdKeyframes)
        {
            allCreatedAndEditedKeyframes.Add(keyframe);
        }
        foreach (var keyframe in pasteResult.modifiedKeyframes)
        {
            allCreatedAndEditedKeyframes.Add(keyframe);
        }
        StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(allCreatedAndEditedKeyframes);
        // All changes from this paste, across every track, are undone together as one step.
        StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(commandStates, "Keyframes pasted"));
    }

    #region Copy and Paste
    /// <summary>
    /// Pastes into the track whose animatable matches the copied track's in trackSearch. When none
    /// exists, it creates a track and adds it to the selected clip. For a copied subtrack, the
    /// whole created dimensional track is the one added and reported, while the keyframes go to its
    /// subtrack at the copied index. The returned result lists the created track so the caller can
    /// register a track-added undo state for it.
    /// </summary>
    private PasteResult PasteIntoEquivilentOrCreate(BotAnimationTrack targetTrack, List<BotAnimationTrack> trackSearch, List<BotKeyframe> keyframesToPaste)
    {
        BotAnimationTrack trackToPasteInto = FindEquivilentEffectorTrack(targetTrack, trackSearch);

        BotAnimationTrack createdEffectorTrack = null;

        if (trackToPasteInto == null)
        {
            createdEffectorTrack = targetTrack.animatable.CreateNewTrack(AnimationManager.Instance.selectedAnimationClip);

            if (targetTrack is MovementAnimationTrack && (targetTrack as MovementAnimationTrack).parentDimensionalTrack != null)
            {
                AnimationManager.Instance.AddTrack(createdEffectorTrack);
                int trackIndex = (targetTrack as MovementAnimationTrack).parentDimensionalTrack.GetIndexForInternalTrack(targetTrack as MovementAnimationTrack).GetValueOrDefault();
                trackToPasteInto = (createdEffectorTrack as DimensionalAnimationTrack).GetInternalTrackFromIndex(trackIndex);
            }
            else
            {
                trackToPasteInto = createdEffectorTrack;
                AnimationManager.Instance.AddTrack(trackToPasteInto);
            }
        }

        PasteResult pasteResult = AddKeyframesToTrack(trackToPasteInto, keyframesToPaste);

        if (createdEffectorTrack != null)
        {
            return new PasteResult(new List<BotAnimationTrack>() { createdEffectorTrack }, pasteResult.createdKeyframes, pasteResult.modifiedKeyframes, pasteResult.modifedCommandStates, pasteResult.insertNeighbors);
        }
        else
        {
            return new PasteResult(new List<BotAnimationTrack>(), pasteResult.createdKeyframes, pasteResult.modifiedKeyframes, pasteResult.modifedCommandStates, pasteResult.insertNeighbors);
        }
    }

    /// <summary>
    /// Matches by the same animatable instance, unlike the type match used for selected targets.
    /// For a subtrack, it takes the first track whose animatable is the parent dimensional track's
    /// animatable and returns that track's subtrack at the same index. Otherwise it returns the
    /// first track with the same animatable, or null when nothing matches.
    /// </summary>
    private BotAnimationTrack FindEquivilentEffectorTrack(BotAnimationTrack targetTrack, List<BotAnimationTrack> tracksToSearch)
    {
        if (targetTrack is MovementAnimationTrack && (targetTrack as MovementAnimationTrack).parentDimensionalTrack != null)
        {
            var dimensionalTrack = (targetTrack as MovementAnimationTrack).parentDimensionalTrack;

            int effectorIndex = dimensionalTrack.GetIndexForInternalTrack(targetTrack as MovementAnimationTrack).GetValueOrDefault();

            foreach (var track in tracksToSearch)
            {
                if (track.animatable == dimensionalTrack.animatable)
                {
                    return (track as DimensionalAnimationTrack).GetInternalTrackFromIndex(effectorIndex);
                }
            }
            return null;
        }

        foreach (var track in tracksToSearch)
        {
            if (track.animatable == targetTrack.animatable)
            {
                return track;
            }
        }

        return null;
    }

    /// <summary>
    /// Clones keyframes onto track, shifted so that the earliest lands on the selected frame, and
    /// adds them in one batch. Returns what was created and overwritten and which neighbors
    /// changed, with undo states captured around the change. Created tracks are never reported
    /// here.
    /// </summary>
    private PasteResult AddKeyframesToTrack(BotAnimationTrack track, List<BotKeyframe> keyframes)
    {
        // An empty list yields an empty result, which merges as a no-op.
        if (keyframes.Count == 0)
        {
            return new PasteResult(new List<BotAnimationTrack>(), new List<BotKeyframe>(), new List<BotKeyframe>(), new List<KeyframeEditedCommandState>(), new List<KeyframeInsertionNeighbor>());
        }

        BotKeyframe firstKeyframe = keyframes[0];

        foreach (var keyframe in keyframes)
        {
            if (keyframe.Frame < firstKeyframe.Frame)
            {
                firstKeyframe = keyframe;
            }
        }
        // Example: copied frames 10, 14 and 20 with the playhead on 50 give delta 40, so the
        // clones land on 50, 54 and 60. A negative delta moves them earlier.
        int delta = AnimationManager.Instance.SelectedFrame - firstKeyframe.Frame;

        List<BotKeyframe> keyframesToAdd = new List<BotKeyframe>();

        foreach (var keyframe in keyframes)
        {
            // Clones past the clip's last frame are dropped; with a 55-frame clip, the clone for
            // frame 60 is left out. A frame equal to durationInFrames is kept.
            if (keyframe.Frame + delta <= AnimationManager.Instance.selectedAnimationClip.durationInFrames)
            {
                BotKeyframe keyframeClone = keyframe.CreateClone(track);
                keyframeClone.Frame += delta;
                keyframesToAdd.Add(keyframeClone);
            }
        }

        List<BotKeyframe> createdKeyframes = new List<BotKeyframe>();
        List<BotKeyframe> modifiedKeyframes = new List<BotKeyframe>();
        List<KeyframeInsertionNeighbor> insertedKeyframeNeighbors = new List<KeyframeInsertionNeighbor>();
        List<BotKeyframe> neighborKeyframeBuffer = new List<BotKeyframe>();
        List<KeyframeEditedCommandState> existingKeyframeCommandStates = new List<KeyframeEditedCommandState>();
        // The track has received none of the new keyframes yet, so each lookup sees only keyframes
        // that existed before the paste.
        foreach (var keyframeToAdd in keyframesToAdd)
        {
            if (track.GetKeyframeFromFrame(keyframeToAdd.Frame) == null)
            {
                // Only movement keyframes are recorded as neighbors, and each only once. Several
                // pasted frames between the same two existing keyframes share one pair of neighbor
                // entries through the buffer.
                var previousKf = track.GetKeyframeBeforeFrame(keyframeToAdd.Frame);
                if (previousKf != null && previousKf is MovementKeyframe && !neighborKeyframeBuffer.Contains(previousKf))
                {
                    KeyframeInsertionNeighbor insertionNeighbor = new KeyframeInsertionNeighbor(previousKf as MovementKeyframe);
                    insertedKeyframeNeighbors.Add(insertionNeighbor);
                    neighborKeyframeBuffer.Add(previousKf);
                }

                var nextKf = track.GetKeyframeAfterFrame(keyframeToAdd.Frame);

                if (nextKf != null && nextKf is MovementKeyframe && !neighborKeyframeBuffer.Contains(nextKf))
                {
                    KeyframeInsertionNeighbor insertionNeighbor = new KeyframeInsertionNeighbor(nextKf as MovementKeyframe);
                    insertedKeyframeNeighbors.Add(insertionNeighbor);
                    neighborKeyframeBuffer.Add(nextKf);
                }

                createdKeyframes.Add(keyframeToAdd);
            }
            else
            {
                // A keyframe already on that frame counts as modified. Its edited state is chosen
                // by the pasted keyframe's type and built now, before AddKeyframes, then refreshed
                // with Recapture after it.
                var existingKf = track.GetKeyframeFromFrame(keyframeToAdd.Frame);
                modifiedKeyframes.Add(existingKf);

                if (keyframeToAdd is MovementKeyframe)
                {
                    existingKeyframeCommandStates.Add(new MovementKeyframeEditedCommandState(existingKf as MovementKeyframe));
                }
                else if (keyframeToAdd is MediaKeyframe)
                {
                    existingKeyframeCommandStates.Add(new MediaKeyframeEditedCommandState(existingKf as MediaKeyframe));
                }
                else if (keyframeToAdd is TriggerKeyframe)
                {
                    existingKeyframeCommandStates.Add(new TriggerKeyframeEditedCommandState(existingKf as TriggerKeyframe));
                }
                else if (keyframeToAdd is OnOffKeyframe)
                {
                    existingKeyframeCommandStates.Add(new OnOffKeyframeEditedCommandState(existingKf as OnOffKeyframe));
                }
            }
        }

        // The auto-X recache is suppressed only for the batch add and cleared right after it. The
        // auto bezier handles are rebalanced explicitly below.
        if (track is MovementAnimationTrack)
        {
            (track as MovementAnimationTrack).supressRecacheAutoX = true;
        }

        track.AddKeyframes(keyframesToAdd);

        if (track is MovementAnimationTrack)
        {
            (track as MovementAnimationTrack).supressRecacheAutoX = false;
        }

        // Created, overwritten and neighbor movement keyframes all get their auto bezier handles
        // rebalanced after the batch add.
        foreach (var keyframe in createdKeyframes)
        {
            if (keyframe is MovementKeyframe)
            {
                (keyframe as MovementKeyframe).ReballanceAutoBezier(false);
            }
        }

        foreach (var keyframe in modifiedKeyframes)
        {
            if (keyframe is MovementKeyframe)
            {
                (keyframe as MovementKeyframe).ReballanceAutoBezier(false);
            }
        }
        // Neighbors are rebalanced before Capture, so the captured state includes their adjusted
        // handles.
        foreach (var insertedKeyframeNeighbor in insertedKeyframeNeighbors)
        {
            insertedKeyframeNeighbor.keyframe.ReballanceAutoBezier(false);
            insertedKeyframeNeighbor.Capture();
        }

        foreach (var editCommand in existingKeyframeCommandStates)
        {
            editCommand.Recapture();
        }

        // Sent once for each track this method fills, so a multi-track paste raises several
        // events.
        UIEvent_KeyframesPasted newEvent = new UIEvent_KeyframesPasted();
        EventsManager.Instance.SendEvent(newEvent);

        return new PasteResult(new List<BotAnimationTrack>(), createdKeyframes, modifiedKeyframes, existingKeyframeCommandStates, insertedKeyframeNeighbors);
    }

    /// <summary>
    /// Collects what one paste changed: created tracks and keyframes, overwritten keyframes with
    /// their edit states, and the neighbors whose handles changed.
    /// </summary>
    private class PasteResult
    {
        public List<BotAnimationTrack> createdAnimationTracks = new List<BotAnimationTrack>();
        public List<BotKeyframe> createdKeyframes = new List<BotKeyframe>();
        public List<BotKeyframe> modifiedKeyframes = new List<BotKeyframe>();
        public List<KeyframeEditedCommandState> modifedCommandStates = new List<KeyframeEditedCommandState>();
        public List<KeyframeInsertionNeighbor> insertNeighbors = new List<KeyframeInsertionNeighbor>();

        /// <summary>
        /// The lists passed in are stored as they are and replace the field initializers.
        /// </summary>
        public PasteResult(List<BotAnimationTrack> createdAnimationTracks, List<BotKeyframe> createdKeyframes, List<BotKeyframe> modifiedKeyframes, List<KeyframeEditedCommandState> modifedCommandStates, List<KeyframeInsertionNeighbor> insertNeighbors)
        {
            this.createdAnimationTracks = createdAnimationTracks;
            this.createdKeyframes = createdKeyframes;
            this.modifiedKeyframes = modifiedKeyframes;
            this.modifedCommandStates = modifedCommandStates;
            this.insertNeighbors = insertNeighbors;
        }

        /// <summary>
        /// Appends the other result's entries into this result's own lists, mutating them in place;
        /// the other result is left unchanged.
        /// </summary>
        public void MergeWithAnotherPasteResult(PasteResult other)
        {
            createdAnimationTracks.AddRange(other.createdAnimationTracks);
            createdKeyframes.AddRange(other.createdKeyframes);
            modifiedKeyframes.AddRange(other.modifiedKeyframes);
            modifedCommandStates.AddRange(other.modifedCommandStates);
            insertNeighbors.AddRange(other.insertNeighbors);
        }
    }
    #endregion
}
