/*
 * Keeps one ConsolidatedTrackKeyframesView per drawn animation track, stored in consolidatedViews
 * under its track, and keeps those views in step with studio events, undo stack changes and
 * keyframe selection changes by marking them dirty. Subclasses decide which tracks are drawn,
 * which template is cloned, and how solo changes and track reordering are laid out.
 * HandleSetActive registers for events and selection changes and then draws. HandleSetInactive
 * calls Reset, which destroys every view and sets midReset, and then unregisters. Zoom and
 * keyframe events are dropped until DrawSelectedAnimation clears midReset. The class also answers
 * each view's data queries about keyframes and selection flags per frame index, and it receives
 * pointer events passed down from the box selection.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JalveVio.Ixdevia.UI;

namespace JalveVio.Bottango.UI
{
	public abstract class AnimationKeyframesView : MonoBehaviour, IEventResponder, IConsolodatedTrackKeyframesViewDataProvider, IPassDownInteractionHandler
    {
        [SerializeField]
        protected ScrollRect scrollRect;
        [SerializeField]
        protected TimeStampView timeStampView;
        [SerializeField]
        protected AnimationTracksView tracksView;
        [SerializeField]
        protected AnimationPanel animationPanel;
        [SerializeField]
        protected AnimationTrackColors colors;
        [SerializeField]
        protected Transform keyframeSpawnParent;
        [SerializeField]
        protected UIBoxSelection boxSelection;

        /// <summary>
        /// When true, CreateConsolidatedTrackView skips any track that is not a
        /// MovementAnimationTrack, even if GetTracksToDraw lists it.
        /// </summary>
        [SerializeField]
        protected bool renderMovementOnly = true;

        /// <summary>
        /// Events can name tracks that have no view, so every lookup checks ContainsKey before
        /// indexing. Finding the track for a given view is a linear scan over the keys.
        /// </summary>
        protected Dictionary<BotAnimationTrack, ConsolidatedTrackKeyframesView> consolidatedViews = new Dictionary<BotAnimationTrack, ConsolidatedTrackKeyframesView>();

        protected bool active = false;
        /// <summary>
        /// Set by Reset and cleared only by DrawSelectedAnimation. While it is set, zoom and
        /// keyframe events return early.
        /// </summary>
        protected bool midReset = false;
        /// <summary>
        /// While set, HandleViewportClick does nothing. LockViewportClick also copies the value to
        /// ToolsManager.
        /// </summary>
        public bool viewportClickLocked = false;

        /// <summary>
        /// CreateConsolidatedTrackView clones the returned object under keyframeSpawnParent and
        /// reads a ConsolidatedTrackKeyframesView component from the clone, so the template must
        /// carry one.
        /// </summary>
        protected abstract GameObject GetTemplate(BotAnimationTrack track);

        /// <summary>
        /// Runs after views are added or removed, after expansion changes, and after undo stack
        /// changes that involve track add, remove or reorder commands.
        /// </summary>
        public abstract void HandleTracksIndexesChanged();

        /// <summary>
        /// ShouldDrawTrack calls this afresh on every check.
        /// </summary>
        protected abstract List<BotAnimationTrack> GetTracksToDraw();

        protected abstract void HandleSoloChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks, List<BotAnimationTrack> soloedTracks);


        /// <summary>
        /// Ties the box selection to the keyframe selection set and sets this object as its next
        /// pass-down handler, so passed-down pointer events reach HandleInteraction.
        /// </summary>
        public virtual void Configure()
        {
            boxSelection.Configure(StudioSelectionManager.Instance.KeyframeSelectionSet, null, null);
            boxSelection.nextPassDownInteractionHandler = this;
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                case UIEvent_AnimationTimeFrameZoomChanged _:
                    if (midReset) { return; }
                    // If the scroll list matchers have not finished, the scroll update waits for
                    // OnAllMatchersComplete. UpdateScrollPosition unsubscribes itself, so the
                    // deferred call runs once.
                    if (ScrollListMatcherOrchestrator.instance.MatchersComplete)
                    {
                        UpdateScrollPosition();
                    }
                    else
                    {
                        ScrollListMatcherOrchestrator.OnAllMatchersComplete += UpdateScrollPosition;
                    }
                    break;
                case UIEvent_AnimationKeyframesChanged keyframesChanged:
                    // Events for tracks belonging to a clip other than the selected one are
                    // ignored.
                    if (midReset || keyframesChanged.animationTrack.parentClip != AnimationManager.Instance.selectedAnimationClip) { return; }

                    if (consolidatedViews.ContainsKey(keyframesChanged.animationTrack))
                    {
                        // Edits that keep the same set of keyframes mark only positions dirty. The
                        // add and remove cases below use the full SetDirty.
                        consolidatedViews[keyframesChanged.animationTrack].SetPositionOnlyDirty();
                    }
                    break;
                case UIEvent_AnimationKeyframesAddedToTrack keyframesAdded:
                    if (midReset || keyframesAdded.animationTrack.parentClip != AnimationManager.Instance.selectedAnimationClip) { return; }

                    if (consolidatedViews.ContainsKey(keyframesAdded.animationTrack))
                    {
                        consolidatedViews[keyframesAdded.animationTrack].SetDirty();
                    }
                    break;
                case UIEvent_AnimationKeyframesRemovedFromTrack keyframesRemoved:
                    if (midReset || keyframesRemoved.animationTrack.parentClip != AnimationManager.Instance.selectedAnimationClip) { return; }

                    if (consolidatedViews.ContainsKey(keyframesRemoved.animationTrack))
                    {
                        consolidatedViews[keyframesRemoved.animationTrack].SetDirty();
                    }
                    break;
                case UIEvent_SoloTrackSelectionChanged soloChanged:
                    HandleSoloChanged(soloChanged.addedTracks, soloChanged.removedTracks, soloChanged.currentTracks);
                    break;
                case UIEvent_UndoStackChanged undoStackChanged:
                    // Every undo block here skips stack changes of type Added. Tracks are gathered
                    // into a HashSet, so a track with many edited keyframes is marked dirty once.
                    if (StudioUndo.CommandStateIsOrContainsType<KeyframeEditedCommandState>(undoStackChanged.commandState) && undoStackChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                    {
                        HashSet<BotAnimationTrack> keyframesToAdjust = new HashSet<BotAnimationTrack>();

                        List<KeyframeEditedCommandState> keyframeCommands = StudioUndo.GetCommandStates<KeyframeEditedCommandState>(undoStackChanged.commandState);
                        foreach (KeyframeEditedCommandState keyframeCommand in keyframeCommands)
                        {
                            List<BotKeyframe> adjustedKeyframes = keyframeCommand.GetKeyframes();
                            foreach (BotKeyframe botKeyframe in adjustedKeyframes)
                            {
                                keyframesToAdjust.Add(botKeyframe.animationTrack);
                            }
                        }

                        foreach (BotAnimationTrack track in keyframesToAdjust)
                        {
                            if (consolidatedViews.ContainsKey(track))
                            {
                                consolidatedViews[track].SetDirty();
                            }
                        }
                        
                        
                    }

                    // A clip duration change affects every track, so every view is marked dirty.
                    if (StudioUndo.CommandStateIsOrContainsType<AnimationClipDurationChangedCommandState>(undoStackChanged.commandState) && undoStackChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                    {
                        foreach (BotAnimationTrack track in consolidatedViews.Keys)
                        {
                            consolidatedViews[track].SetDirty();
                        }
                    }

                    // Any add, remove or reorder of tracks inside the command state triggers a
                    // full relayout of the rows.
                    if ((StudioUndo.CommandStateIsOrContainsType<AnimationTracksRemovedCommandState>(undoStackChanged.commandState)
                        || StudioUndo.CommandStateIsOrContainsType<AnimationTrackAddedCommandState>(undoStackChanged.commandState)
                        || (StudioUndo.CommandStateIsOrContainsType<AnimationTracksIndexesChangedCommandState>(undoStackChanged.commandState)))
                        && undoStackChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                    {
                        HandleTracksIndexesChanged();
                        break;
                    }

                    break;
                case UIEvent_AnimationTracksIndexesChanged _:
                    HandleTracksIndexesChanged();
                    break;
                case UIEvent_AnimationTracksRemoved _:
                case UIEvent_AnimationTrackCreated _:
                    // SetInvalid receives false for tracks in the clip's invalid list and true for
                    // all others. This matches the false that CreateConsolidatedTrackView passes
                    // for invalid tracks.
                    List<BotAnimationTrack> invalidTracks = AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks();
                    foreach(BotAnimationTrack track in consolidatedViews.Keys) 
                    {
                        consolidatedViews[track].SetInvalid(!invalidTracks.Contains(track));
                    }
                    break;
                case UIEvent_AnimationTrackExpansionChanged expansionChange:
                    if (consolidatedViews.ContainsKey(expansionChange.targetTrack))
                    {
                        // The layout pass below runs even when the track has no view.
                        consolidatedViews[expansionChange.targetTrack].SetExpanded(expansionChange.isExpanded);
                    }
                    HandleTracksIndexesChanged();
                    break;
                case UIEvent_AnimationDurationChanged _:
                    //trick the view to think the structure has fundamentally flipped
                    foreach (BotAnimationTrack track in consolidatedViews.Keys)
                    {
                        consolidatedViews[track].SetDirty();
                    }
                    break;

            }
        }

        /// <summary>
        /// Registers for events and selection changes before drawing, so updates raised while
        /// drawing are not missed.
        /// </summary>
        public virtual void HandleSetActive()
        {
            active = true;
            EventsManager.Instance.RegisterResponder(this, true);
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged += HandleKeyframeSelectionChanged;
            DrawSelectedAnimation();
        }

        /// <summary>
        /// Reset runs first, so midReset stays true until the next DrawSelectedAnimation. Any
        /// scroll update still waiting on the matchers is also detached here.
        /// </summary>
        public virtual void HandleSetInactive()
        {
            Reset();
            ScrollListMatcherOrchestrator.OnAllMatchersComplete -= UpdateScrollPosition;
            EventsManager.Instance.RegisterResponder(this, false);
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= HandleKeyframeSelectionChanged;
            active = false;
        }

        /// <summary>
        /// The managers may already be gone during teardown, hence the null checks. Views are not
        /// destroyed here, unlike HandleSetInactive.
        /// </summary>
        public virtual void HandleDestroy()
        {
            ScrollListMatcherOrchestrator.OnAllMatchersComplete -= UpdateScrollPosition;
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
            if (StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= HandleKeyframeSelectionChanged;
            }
        }

        /// <summary>
        /// The dictionary is replaced after the loop rather than cleared inside it, because
        /// changing it while enumerating would throw. Each view is disposed before its GameObject
        /// is destroyed.
        /// </summary>
        public virtual void Reset()
        {
            midReset = true;
            foreach (BotAnimationTrack track in consolidatedViews.Keys)
            {
                consolidatedViews[track].Dispose();
                Destroy(consolidatedViews[track].gameObject);
            }
            consolidatedViews = new Dictionary<BotAnimationTrack, ConsolidatedTrackKeyframesView>();
        }

        /// <summary>
        /// The base only clears midReset. Until this runs after a Reset, zoom and keyframe events
        /// are dropped.
        /// </summary>
        public virtual void DrawSelectedAnimation()
        {
            midReset = false;
        }

        #region Interaction Callbacks and Logic
        /// <summary>
        /// Only PointerUp is handled, and it is treated as a click on empty viewport.
        /// </summary>
        public void HandleInteraction(EventTriggerType triggerType, PointerEventData eventData)
        {
            switch (triggerType)
            {
                case EventTriggerType.PointerUp:
                    HandleViewportClick();
                    break;
            }
        }

        protected virtual void CreateConsolidatedTrackView(BotAnimationTrack animationTrack)
        {
            // The guards run in order: the track must be in the drawn list, it must pass the
            // movement-only filter, and it must not already have a view.
            if (!ShouldDrawTrack(animationTrack)) { return; }

            if (renderMovementOnly && !(animationTrack is MovementAnimationTrack))
            {
                return;
            }

            if(consolidatedViews.ContainsKey(animationTrack))
            {
                return;
            }

            List<BotAnimationTrack> invalidTracks = AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks();
            // The clone is explicitly activated after instantiation. The provider is set so that
            // the view can query this object for its keyframes and selection state.
            GameObject newView = Instantiate(GetTemplate(animationTrack).gameObject, keyframeSpawnParent);
            newView.SetActive(true);
            consolidatedViews.Add(animationTrack, newView.GetComponent<ConsolidatedTrackKeyframesView>());
            consolidatedViews[animationTrack].SetDataProvider(this);
            if(invalidTracks.Contains(animationTrack))
            {
                consolidatedViews[animationTrack].SetInvalid(false);
            }
        }

        /// <summary>
        /// Does nothing for a track without a view, so callers may pass tracks that were never
        /// drawn.
        /// </summary>
        protected virtual void RemoveConsolidatedTrackView(BotAnimationTrack animationTrack)
        {
            if (!consolidatedViews.ContainsKey(animationTrack))
            {
                return;
            }

            consolidatedViews[animationTrack].Dispose();
            Destroy(consolidatedViews[animationTrack].gameObject);
            consolidatedViews.Remove(animationTrack);
        }

        /// <summary>
        /// Shift adds the keyframe to the selection. Ctrl or Command toggles it. A plain click
        /// replaces the selection only when the keyframe is not already selected, so pressing on
        /// one keyframe of a multi-selection keeps the whole group.
        /// </summary>
        public void HandleTrackClickPointerDown(IFrameContainer selected)
        {
            if (selected == null) { return; }

            BotKeyframe selectedKeyframe = selected as BotKeyframe;

            bool itemIsSelected = StudioSelectionManager.Instance.KeyframeSelectionSet.itemIsSelected(selectedKeyframe);

            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(selectedKeyframe);
                return;
            }

            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.RightControl))
            {
                if (itemIsSelected)
                {
                    StudioSelectionManager.Instance.KeyframeSelectionSet.RemoveFromSelection(selectedKeyframe);
                }
                else
                {
                    StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(selectedKeyframe);
                }
                return;
            }

            if (!itemIsSelected)
            {
                StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(selectedKeyframe);
            }
        }

        /// <summary>
        /// Returns the KeyframeLookup of the track that owns the given view. If the view is not
        /// registered, it returns an empty array.
        /// </summary>
        public IFrameContainer[] GetFrameContainersAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView)
        {
            if (consolidatedViews.ContainsValue(consolidatedView))
            {
                foreach (BotAnimationTrack track in consolidatedViews.Keys)
                {
                    if (consolidatedViews[track] == consolidatedView)
                    {
                        return track.KeyframeLookup;
                    }
                }
            }
            return new IFrameContainer[0];
        }

        /// <summary>
        /// Builds a flag array parallel to KeyframeLookup. For example, with a lookup of length 5
        /// and the entries at indexes 1 and 3 selected, the result is [false, true, false, true,
        /// false]. An unregistered view gets an empty array.
        /// </summary>
        public bool[] GetSelectedFramesAtFrameIndexes(ConsolidatedTrackKeyframesView consolidatedView)
        {
            if (consolidatedViews.ContainsValue(consolidatedView))
            {
                foreach (BotAnimationTrack track in consolidatedViews.Keys)
                {
                    if (consolidatedViews[track] == consolidatedView)
                    {
                        HashSet<ISelectable> selectedItemsHash = StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelectionHash;
                        bool[] selections = new bool[track.KeyframeLookup.Length];
                        for (int i = 0; i < track.KeyframeLookup.Length; i++)
                        {
                            selections[i] = selectedItemsHash.Contains(track.KeyframeLookup[i]);
                        }
                        return selections;
                    }
                }
            }
            return new bool[0];
        }

        /// <summary>
        /// Length of the selected clip in frames, read live on each call.
        /// </summary>
        public int GetFrameDurration()
        {
            return AnimationManager.Instance.selectedAnimationClip.durationInFrames;
        }

        /// <summary>
        /// Only tracks whose keyframes were newly selected or unselected are refreshed, each once
        /// through the set, and only their selection state is marked dirty. Every item is cast to
        /// BotKeyframe to find its track.
        /// </summary>
        protected virtual void HandleKeyframeSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            HashSet<BotAnimationTrack> tracksToSelectionUpdate = new HashSet<BotAnimationTrack>();

            foreach (ISelectable selectable in newlySelected)
            {
                tracksToSelectionUpdate.Add((selectable as BotKeyframe).animationTrack);
            }
            foreach (ISelectable selectable in unselected)
            {
                tracksToSelectionUpdate.Add((selectable as BotKeyframe).animationTrack);
            }

            foreach (BotAnimationTrack track in tracksToSelectionUpdate)
            {
                if (consolidatedViews.ContainsKey(track))
                {
                    consolidatedViews[track].SetSelectionOnlyDirty();
                }
            }            
        }
        #endregion

        /// <summary>
        /// The flag is kept both here and on ToolsManager, so the two stay in step.
        /// </summary>
        public void LockViewportClick(bool locked)
        {
            viewportClickLocked = locked;
            ToolsManager.Instance.graphViewportClickLocked = locked;
        }

        /// <summary>
        /// A click on empty viewport clears the keyframe, part, animation track and animation maker
        /// selections and empties the solo tracks.
        /// </summary>
        public virtual void HandleViewportClick()
        {
            if (viewportClickLocked) { return; }

            StudioSelectionManager.Instance.KeyframeSelectionSet.ClearSelection();
            StudioSelectionManager.Instance.PartSelectionSet.ClearSelection();
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.ClearSelection();
            StudioSelectionManager.Instance.AnimationMakerSelectionSet.ClearSelection();
            AnimationManager.Instance.soloTracks.Clear();
        }

        protected virtual void UpdateScrollPosition()
        {
            // Only the horizontal position moves, to where the selected frame sits on the time
            // stamp view. The vertical position is kept. Removing the handler is harmless when it
            // was called directly rather than through the event.
            scrollRect.normalizedPosition = new Vector2(timeStampView.GetNormalizedPositionOfFrame(AnimationManager.Instance.SelectedFrame), scrollRect.normalizedPosition.y);
            ScrollListMatcherOrchestrator.OnAllMatchersComplete -= UpdateScrollPosition; // we only want to do this the one time
            ScrollListMatcherOrchestrator.instance.ForceReevaluate(true);
        }

        #region draw logic
        /// <summary>
        /// Tracks outside the drawn list are ignored, so no relayout happens for them.
        /// </summary>
        public virtual void HandleTrackAdded(BotAnimationTrack track)
        {
            if (ShouldDrawTrack(track))
            {
                HandleDrawnTracksChanged(new List<BotAnimationTrack> { track }, new List<BotAnimationTrack>());
            }
        }

        /// <summary>
        /// Tracks are passed through unchecked, because RemoveConsolidatedTrackView ignores tracks
        /// that have no view.
        /// </summary>
        public virtual void HandleTracksRemoved(List<BotAnimationTrack> tracks)
        {
            HandleDrawnTracksChanged(new List<BotAnimationTrack>(), tracks);
        }

        protected virtual bool ShouldDrawTrack(BotAnimationTrack track)
        {
            return GetTracksToDraw().Contains(track);
        }

        protected List<BotAnimationTrack> GetSoloedTracks()
        {
            return AnimationManager.Instance.soloTracks.soloedTracks;
        }

        /// <summary>
        /// Removals run before additions, and the layout is recomputed once at the end rather than
        /// once per track.
        /// </summary>
        protected virtual void HandleDrawnTracksChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks)
        {
            foreach (BotAnimationTrack track in removedTracks)
            {
                RemoveConsolidatedTrackView(track);
            }

            foreach (BotAnimationTrack track in addedTracks)
            {
                CreateConsolidatedTrackView(track);
            }
            HandleTracksIndexesChanged();
        }

        /// <summary>
        /// Returns at most one keyframe: the one at the given frame on the view's track. The list
        /// is empty when the view is unregistered or the frame holds no keyframe.
        /// </summary>
        public List<ISelectable> GetSelectablesForFrame(ConsolidatedTrackKeyframesView consolidatedView, int frame)
        {
            List<ISelectable> selectables = new List<ISelectable>();
            foreach (BotAnimationTrack track in consolidatedViews.Keys)
            {
                if (consolidatedViews[track] == consolidatedView)
                {
                    BotKeyframe keyframe = track.GetKeyframeFromFrame(frame);
                    if (keyframe != null)
                    {
                        selectables.Add(keyframe);
                    }
                    return selectables;
                }
            }
            return selectables;
        }

        /// <summary>
        /// A null container gives an empty list. Otherwise the list holds the single track that
        /// owns the keyframe.
        /// </summary>
        public List<BotAnimationTrack> GetAnimationTracksForFrameContainer(IFrameContainer frameContainer)
        {
            List<BotAnimationTrack> botAnimationTracks = new List<BotAnimationTrack>();

            if (frameContainer != null)
            {
                botAnimationTracks.Add((frameContainer as BotKeyframe).animationTrack);
            }

            return botAnimationTracks;
        }
        #endregion
    }
}
